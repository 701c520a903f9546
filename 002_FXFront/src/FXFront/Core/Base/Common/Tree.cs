/*
 * Ordered tree in which each node has the concrete type T deriving from Tree<T, U>, holds a parent
 * reference and an ordered child list, and carries U tags through Tagable. insertChild is where
 * attaching happens: it adds the node to this list and then calls setParent, which first removes
 * the node from its former parent's list. The add, move, before/after and setChildren methods are
 * built on insertChild, moveChild and removeChild. The query and traversal members walk parent
 * links or recurse over children.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    /**
    親木構造を表すクラスとしてのTree。子に対して順序関係があるとする。
    */
    public class Tree<T, U> : Tagable<U> where T : Tree<T, U>
    {
        /// <summary>
        /// Positions in this list are the indexes used by insertChild, moveChild, childIndex and
        /// the sibling queries.
        /// </summary>
        List<T> __children = default(List<T>);

        public T parent { get; private set; }
        public Tree()
        {
            this.parent = null;
            this.__children = new List<T>();
        }
        /// <summary>
        /// Records the parent link only; calling it directly does not add this node to the new
        /// parent's list, which insertChild does beforehand.
        /// </summary>
        public void setParent(T _parent)
        {
            if (this.parent != null)
            {
                // 親を切り替えるときに親から子供をわたって古い関係を消す
                this.parent.removeChild(this as T);
            }
            this.attachParent(_parent);
        }
        /// <summary>
        /// Virtual hooks let subclasses react when a link is set or cleared. setParent calls
        /// attachParent and removeChild calls detachParent.
        /// </summary>
        protected virtual void attachParent(T _parent)
        {
            this.parent = _parent;
        }

        protected virtual void detachParent()
        {
            this.parent = null;
        }

        // some common definitions
        public bool isRoot
        {
            get
            {
                return this.parent == null;
            }
        }

        public T root
        {
            get
            {
                // Follows parent links upward; a root returns itself.
                T node = (this as T);
                while (node.parent != null)
                {
                    node = node.parent;
                }
                return node;
            }
        }

        /// <summary>
        /// insertChild asserts this in debug builds before attaching.
        /// </summary>
        public virtual bool validNode(T c)
        {
            // 原理的に違反するメソッドはオーバーライドで防ぐことにする
            return true;
        }

        public int childCount
        {
            get
            {
                return this.__children.Count;
            }
        }

        public bool childEmpty
        {
            get
            {
                return this.__children.Count == 0;
            }
        }

        public bool childNonEmpty
        {
            get
            {
                return this.__children.Count > 0;
            }
        }

        public bool hasChild(T c)
        {
            return this.__children.Contains(c);
        }

        /**
        列挙子を更新しながら用いる場合には、childListの最初に溜めこんでから使うこと。
        */
        public IEnumerable<T> children { get { return this.__children; } }

        /**
        childrenは変更中のリストを保持している場合あり（addChildがそう）。変更に際してそれを見られると、reference exception
        */
        public List<T> childList { get { return this.__children; } }

        /// <summary>
        /// Linear search returning the position of c, or null when c is not a child.
        /// </summary>
        public Int32? childIndex(T c)
        {
            int index = this.__children.FindIndex(0, this.__children.Count, a => a == c);
            if (0 <= index)
            {
                return index;
            }
            return default(Int32?);
        }

        public T this[int i]
        {
            get
            {
                return this.__children[i];
            }
        }

        public T headChild
        {
            get
            {
                return this.__children.Head();
            }
        }

        public T lastChild
        {
            get
            {
                // Returns null rather than throwing when there are no children.
                return this.childEmpty ? null : this.__children[this.childCount - 1];
            }
        }

        // 操作

        public void addChild(params T[] childs)
        {
            // Children are appended in argument order; insertChild skips any that are already
            // present.
            this.addChilds(new List<T>(childs));
        }

        public void addChilds(List<T> childs)
        {
            foreach (T c in childs)
            {
                this.insertChild(c, this.__children.Count);
            }
        }

        public void addChildIfNeeded(params T[] childs)
        {
            foreach (T c in childs)
            {
                if (!this.hasChild(c))
                {
                    this.insertChild(c, this.childCount);
                }
            }
        }

        public void addChildFront(T c)
        {
            this.insertChild(c, 0);
        }

        public virtual void insertChild(T c, int index)
        {
            Assert.Debug(this.validNode(c));
            if (!this.hasChild(c))
            {
                // Out-of-range indexes are clamped, so -3 inserts at the front and 99 appends. A
                // node already in this list stays where it is.
                var _index = Math.Max(0, Math.Min(index, this.childCount));
                this.__children.Insert(_index, c);
                // Done after the insert: setParent removes c from its previous parent's list
                // before recording this node as the new parent.
                c.setParent(this as T);
            }
        }

        public virtual void removeChild(T c)
        {
            // The parent link is cleared before the list removal, so detachParent overrides run
            // while the node is still listed.
            c.detachParent();
            this.__children.Remove(c);
        }

        public virtual void moveChild(T c, int index)
        {
            Assert.Debug(this.hasChild(c));
            // The index is clamped to the last position and refers to the list after c is taken
            // out. With [a,b,c], moveChild(a, 2) removes a to get [b,c] and inserts it at 2,
            // giving [b,c,a].
            var _index = Math.Max(0, Math.Min(index, this.childCount - 1));
            this.__children.Remove(c);
            this.__children.Insert(_index, c);
        }

        /**
        after=null means 先端に挿入
        */
        public T addChildAfter(T c, T after)
        {
            Assert.Debug(after == null || this.hasChild(after));
            // A null anchor inserts at the front; otherwise c goes right after the anchor. The
            // returned node serves as the next anchor, which addChildsAfter relies on to keep the
            // input order.
            this.insertChild(c, after == null ? 0 : this.childIndex(after).Value + 1);
            return c;
        }
        public T addChildsAfter(List<T> cs, T after)
        {
            var _after = after;
            foreach (var c in cs)
            {
                _after = this.addChildAfter(c, _after);
            }
            return _after;
        }

        public T addChildBefore(T c, T before)
        {
            Assert.Debug(before == null || this.hasChild(before));
            // A null anchor appends at the end, the opposite of addChildAfter.
            this.insertChild(c, before == null ? this.childCount : this.childIndex(before).Value);
            return c;
        }

        public T addChildsBefore(List<T> cs, T before)
        {
            var _before = before;
            for (var i = 0; i < cs.Count; i++)
            {
                // Walking backwards and anchoring each node before the one just inserted keeps cs
                // in order. For example, [x,y] before b in [a,b] gives [a,x,y,b].
                _before = this.addChildBefore(cs[cs.Count - 1 - i], _before);
            }
            return _before;
        }

        // add, move only

        /**
        after = null means to move at the first position
        */
        public T moveChildAfter(T c, T after)
        {
            if (this.hasChild(c) && (after == null || this.hasChild(after)))
            {
                var srcIndex = this.childIndex(c);
                // A null anchor becomes -1, so that dstIndex + 1 targets slot 0.
                var dstIndex = after == null ? -1 : this.childIndex(after).Value;
                if (srcIndex < dstIndex)
                {
                    // c lies before the anchor, so removing c shifts the anchor down one and
                    // inserting at dstIndex lands right after it. [a,b,c,d] with moveChildAfter(a,
                    // c) gives [b,c,a,d].
                    this.moveChild(c, dstIndex);
                }
                else if (dstIndex + 1 == srcIndex)
                {
                    // ok: do nothing （none)
                }
                else if (dstIndex < srcIndex)
                {
                    // c lies after the anchor, so there is no shift. [a,b,c,d] with
                    // moveChildAfter(d, a) inserts at 1, giving [a,d,b,c].
                    this.moveChild(c, dstIndex + 1);
                }
                return c;
            }
            else
            {
                // Either node is not a child: debug builds assert, and release builds leave the
                // list unchanged and return the anchor.
                Assert.DebugFalse();
                return after;
            }
        }

        public T moveChildsAfter(List<T> cs, T after)
        {
            var _after = after;
            foreach (var c in cs)
            {
                _after = this.moveChildAfter(c, _after);
            }
            return _after;
        }

        public T moveChildBefore(T c, T before)
        {
            if (this.hasChild(c) && (before == null || this.hasChild(before)))
            {
                var srcIndex = this.childIndex(c).Value;
                // A null anchor means the end, represented by childCount.
                var dstIndex = before == null ? this.childCount : this.childIndex(before).Value;
                if (srcIndex + 1 != dstIndex)
                {
                    if (srcIndex < dstIndex)
                    {
                        // Minus one offsets the shift caused by removing c. [a,b,c,d] with
                        // moveChildBefore(a, d) gives [b,c,a,d], and a null anchor moves a to the
                        // end.
                        this.moveChild(c, dstIndex - 1);
                    }
                    else if (dstIndex < srcIndex)
                    {
                        this.moveChild(c, dstIndex);
                    }
                }
                return c;
            }
            else
            {
                Assert.DebugFalse();
                return before;
            }
        }

        public T moveChildsBefore(List<T> cs, T before)
        {
            var _before = before;
            // As in addChildsBefore, backwards iteration keeps cs in order ahead of the anchor.
            for (var i = cs.Count - 1; i >= 0; i--)
            {
                _before = this.moveChildBefore(cs[i], _before);
            }
            return _before;
        }

        /// <summary>
        /// setChildren uses this to place a node after an anchor whether or not it is already a
        /// child. Nodes from another parent are attached through insertChild.
        /// </summary>
        public T addOrMoveChildAfter(T c, T after)
        {
            if (this.hasChild(c))
            {
                this.moveChildAfter(c, after);
            }
            else
            {
                this.addChildAfter(c, after);
            }
            return c;
        }

        // remove

        public void removeChilds(IEnumerable<T> cs)
        {
            foreach (var c in cs)
            {
                this.removeChild(c);
            }
        }

        /**
        remove all the children
        */
        public void removeChildren()
        {
            // Re-reads the head each pass because removeChild shrinks the list; a foreach over a
            // List that changes while enumerating throws.
            while (!this.__children.IsEmpty())
            {
                this.removeChild(this.__children.Head());
            }
        }

        public void removeChildrenAfter(T c)
        {
            if (c != null)
            {
                Assert.Debug(this.hasChild(c));
                // inutitively, children after c's index 
                for (var child = this.nextSiblingOf(c); child != null; child = this.nextSiblingOf(c))
                {
                    this.removeChild(child);
                }
            }
            else
            {
                // A null c removes every child, which setChildren relies on when given an empty
                // list.
                this.removeChildren();
            }
        }

        /**
        just clears the list of children, not change the parent
        */
        public void clearChildren()
        {
            foreach (var c in this.__children)
            {
                // Resets each child's link directly, bypassing detachParent and removeChild.
                c.parent = null;
            }
            this.__children.Clear();
        }

        public void setChildren(List<T> childs)
        {
            // Each node is placed right after the previous one, starting at the front, so the list
            // begins with childs in order. Whatever remains after the last placed node is then
            // removed.
            T last = null;
            foreach (T child in childs)
            {
                last = this.addOrMoveChildAfter(child, last);
            }
            this.removeChildrenAfter(last);
        }

        /**
        リストの一部分を置き換える。置き換える位置が、childsの要素の連続部分でない時にはうまく行かない。
        */
        public void replaceChild(T replacer, List<T> childs)
        {
            Assert.Debug(replacer != null);
            Assert.Debug(!this.hasChild(replacer));
            Assert.Debug(childs.Count > 0);
            // all c is child of this
            foreach (var c in childs)
            {
                if (!this.hasChild(c))
                {
                    Assert.Debug(false);
                    return;
                }
            }

            // set replacer to splicing position for childs
            var _children = new List<T>();
            foreach (var c in this.__children)
            {
                if (!childs.Exists(cc => cc == c))
                {
                    _children.Add(c);
                }
            }
            // With [a,b,c,d] and childs [b,c], filtering gave [a,d] and b sits at 1, so the target
            // is [a,r,d]. setChildren then adds or moves nodes into that order and removes b and
            // c.
            _children.Insert(this.childIndex(childs[0]).Value, replacer);
            this.setChildren(_children);
        }

        /**
        引数が親の子でない場合はnullを返す
        */
        public T nextSiblingOf(T c)
        {
            if (this.hasChild(c))
            {
                var index = this.childIndex(c).Value;
                if (index + 1 < this.childCount)
                {
                    return this.__children[index + 1];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public T prevSiblingOf(T c)
        {
            if (this.hasChild(c))
            {
                var index = this.childIndex(c).Value;
                if (index > 0)
                {
                    return this.__children[index - 1];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /**
        兄弟ノード（同じ親のひとつ隣）
        */
        public T nextSibling
        {
            get
            {
                // A root has no parent and therefore no siblings, so null is returned.
                var _parent = this.parent as Tree<T, U>;
                if (_parent == null)
                {
                    return null;
                }
                else
                {
                    return _parent.nextSiblingOf(this as T);
                }
            }
        }

        public T prevSibling
        {
            get
            {
                var _parent = this.parent as Tree<T, U>;
                if (_parent == null)
                {
                    return null;
                }
                else
                {
                    return _parent.prevSiblingOf(this as T);
                }
            }
        }

        public int depth
        {
            get
            {
                // Counts parent links up to the root, so a root has depth 0 and its children depth
                // 1.
                int _depth = 0;
                var node = (this as T);
                while (node.parent != null)
                {
                    _depth++;
                    node = node.parent;
                }
                return _depth;
            }
        }

        /**
        sutable for only-one-hierarchy (not linear) structure
        */
        public List<T> ancestors(bool includeSelf = true)
        {
            // Ordered from this node, when included, up to the root.
            List<T> lst = new List<T>();
            if (includeSelf) lst.Add(this as T);
            var node = (this as T);
            while (node.parent != null)
            {
                node = node.parent;
                lst.Add(node);
            }
            return lst;
        }

        /// <summary>
        /// Lazy counterpart of ancestors, with the same order.
        /// </summary>
        public IEnumerable<T> enumerateAncstors(bool includeSelf = true)
        {
            if (includeSelf) yield return this as T;
            var node = (this as T);
            while (node.parent != null)
            {
                node = node.parent;
                yield return node;
            }
        }

        public bool isDescendentOf(T t)
        {
            // Starts at this node, so every node counts as its own descendant; isAncestorOf shares
            // this self-inclusion.
            for (var node = this as T; node != null; node = node.parent)
            {
                if (node == t) return true;
            }
            return false;
        }

        public bool isAncestorOf(T t)
        {
            return t.isDescendentOf(this as T);
        }

        public List<T> descendents
        {
            get
            {
                // Post-order: each child's subtree comes first, in child order, and the node
                // itself is added last.
                List<T> desc = new List<T>();
                foreach (var c in this.__children)
                {
                    foreach (var d in c.descendents)
                    {
                        desc.Add(d);
                    }
                }
                desc.Add(this as T);
                return desc;
            }
        }

        /**
        visitor returns true on success, false on failure
        */
        public bool visitTopDownDescendents(Func<T, bool> visitor)
        {
            // Pre-order: a node is visited before its children, and the first false stops the
            // whole walk and is returned upward.
            if (!visitor(this as T)) return false;
            foreach (var c in this.__children)
            {
                if (!c.visitTopDownDescendents(visitor)) return false;
            }
            return true;
        }

        public T findDescendent(Predicate<T> matcher)
        {
            // Depth-first pre-order search returning the first match, or null when nothing
            // matches.
            if (matcher(this as T)) return this as T;
            foreach (var c in this.__children)
            {
                var desc = c.findDescendent(matcher);
                if (desc != null) return desc;
            }
            return null;
        }
    }
}
