/*
 * Lets an object carry a set of tags of type T, each optionally paired with a TagObject that holds
 * extra data for that tag. Tagable creates its tag set on the first read of tags and its
 * tag-to-object dictionary on the first object insert. Each tag is kept at most once, and
 * detaching a tag removes its object with it.
 */
using System;
using System.Collections.Generic;
namespace FXCore
{
    public class TagObject<T>
    {
        public readonly T tag;

        protected TagObject(T tag)
        {
            this.tag = tag;
        }
    }

    public abstract class Tagable<T>
    {
        private HashSet<T> __tags;
        private Dictionary<T, TagObject<T>> tagObjects;

        /// <summary>
        /// Any read, including one through hasTag, creates the empty set if needed, so this never
        /// returns null.
        /// </summary>
        public HashSet<T> tags
        {
            get
            {
                if (__tags == null) {
                    __tags = new HashSet<T>();
                }
                return __tags;
            }
        }

        protected Tagable()
        {
            __tags = null;
            tagObjects = null;
        }

        private void __insertTag(T tag)
        {
            tags.Add(tag);
        }

        private void __insertTagObject(TagObject<T> tagObject)
        {
            __insertTag(tagObject.tag);

            if (tagObjects == null) {
                tagObjects = new Dictionary<T, TagObject<T>>();
            }
            tagObjects[tagObject.tag] = tagObject;
        }

        private void __removeTag(T tag)
        {
            tags.Remove(tag);
            if (tagObjects != null && tagObjects.ContainsKey(tag)) {
                tagObjects.Remove(tag);
            }
        }

        public bool hasTag(T tag)
        {
            return tags.Contains(tag);
        }


        public void attachTag(T tag)
        {
            if (!hasTag(tag))
                __insertTag(tag);
        }


        public void setTag(T tag)
        {
            attachTag(tag);
        }

        public void attachTags(List<T> tags_)
        {
            foreach (var tag in tags_)
                attachTag(tag);
        }

        /// <summary>
        /// Does nothing when the tag is already present, even as a plain tag, so the earlier entry
        /// wins and no object is recorded for it.
        /// </summary>
        public void attachTagObject(TagObject<T> tobject)
        {
            if (!hasTag(tobject.tag))
                __insertTagObject(tobject);
        }

        public void attachTagObjects(List<TagObject<T>> tobjects)
        {
            foreach (var tobject in tobjects)
                attachTagObject(tobject);
        }

        public void detachTag(T tag)
        {
            if (hasTag(tag))
                __removeTag(tag);
        }

        public TagObject<T> tagObjectFor(T tag)
        {
            if (tagObjects != null && tagObjects.ContainsKey(tag)) {
                return tagObjects[tag];
            }
            return null;
        }

        /// <summary>
        /// Returns the tag with its object, or with null when it was attached as a plain tag;
        /// returns null when the tag is absent.
        /// </summary>
        public (T, TagObject<T>)? findTag(T tag)
        {
            if (tags.Contains(tag)) {
                return (tag, tagObjectFor(tag));
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns the first match in HashSet enumeration order, which is undefined, so when
        /// several tags match, which one is returned cannot be predicted.
        /// </summary>
        public (T, TagObject<T>)? findTag(Predicate<T> filter)
        {
            foreach (var tag in tags) {
                if (filter(tag)) {
                    return (tag, tagObjectFor(tag));
                }
            }

            return null;
        }
    }
}
