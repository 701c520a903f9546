/*
 * Adds functional-style helpers to List<T>: head and tail access, mapping, filtering, zipping and
 * reversing. Append adds to the receiver itself. Every other helper that returns a list builds a
 * new one and leaves the receiver unchanged, so calls can be chained without touching the source
 * list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace CSExtension
{
	public static class ListExtension
	{
		public static bool IsEmpty<T>(this List<T> list)
		{
			return list.Count == 0;
		}

		public static bool NonEmpty<T>(this List<T> list)
		{
			return list.Count > 0;
		}

		/// <summary>
		/// On an empty list this returns default(T), which is null for reference types and zero for
		/// numbers. An empty list and a list whose first element is the default value therefore
		/// look the same to the caller.
		/// </summary>
		public static T Head<T>(this List<T> list)
		{
			return list.Count > 0 ? list[0] : default(T);
		}

		public static T Last<T>(this List<T> list)
		{
			return list.Count  > 0 ? list[list.Count - 1] : default(T);
		}

		/// <summary>
		/// Builds a one-element list holding a and inserts the receiver after it, so [b, c].Cons(a)
		/// yields [a, b, c].
		/// </summary>
		public static List<T> Cons<T>(this List<T> list, T a)
		{
            var result = new List<T>{a};
			result.InsertRange(1, list);
			return result;
		}

		public static List<T> Merge<T>(this List<T> list, List<T> that)
		{
			var result = new List<T>(list);
            result.AddRange(that);
			return result;
		}

        public static List<T> Merge<T>(this List<T> list, params T[] those)
        {
            return list.Merge(new List<T>(those));
        }

		/// <summary>
		/// Unlike the other helpers, this changes the receiver in place.
		/// </summary>
		public static void Append<T>(this List<T> list, T a)
		{
			list.Add(a);
		}

		public static List<T> Tail<T>(this List<T> list)
		{
			if (list.Count > 0) {
                var result = new List<T>(list);
				result.RemoveRange(0, 1);
				return result;
			}
			return new List<T>();
		}

		/// <summary>
		/// Copies the list and removes the first count items, so [a, b, c].Drop(2) gives [c]. When
		/// count exceeds the length, the result is an empty list.
		/// </summary>
		public static List<T> Drop<T> (this List<T> list, int count)
		{
			if (list.Count >= Math.Max(count, 0)) {
                var result = new List<T>(list);
				result.RemoveRange(0, count);
				return result;
			}
			return new List<T>();
		}

		public static List<T> DropRight<T> (this List<T> list, int count)
		{
			if (list.Count >= Math.Max(count, 0)) {
                var result = new List<T>(list);
				// Removes the last count items from the copy: [a, b, c].DropRight(1) starts at
				// index 3 - 1 = 2 and yields [a, b].
				result.RemoveRange(list.Count - count, count);
				return result;
			}
			return new List<T>();
		}

		public static List<U> Map<T, U> (this List<T> list, Func<T, U> mapper)
		{
            var result = new List<U>();
            foreach(var t in list) {
                result.Add(mapper(t));
            }
            return result;
		}

		public static List<U> FlatMap<T, U> (this List<T> list, Func<T, List<U>> mapper)
		{
            var result = new List<U>();
            foreach(var t in list) {
                result.AddRange(mapper(t));
            }
            return result;
		}

		public static List<T> Filter<T> (this List<T> list, Func<T, bool> filter)
		{
            return list.FindAll((t) => { return filter(t);});
		}

		/// <summary>
		/// Keeps only elements of type U and then casts them. The result can be shorter than the
		/// input but holds no nulls from failed casts.
		/// </summary>
		public static List<U> FilterType<T, U> (this List<T> list) where U : class
		{
            return list.Filter((e) => e is U).Map((e) => e as U);
		}

		/// <summary>
		/// Keeps the first occurrence of each value in its original order. Contains scans the
		/// growing result each time, so the cost grows with the square of the length.
		/// </summary>
		public static List<T> FilterUnique<T> (this List<T> list)
		{
            var result = new List<T>();
            foreach(var t in list) {
                if(!result.Contains(t)) result.Add(t);
            }
            return result;
		}

		/// <summary>
		/// Unlike FilterType, this keeps every position: elements that are not U become null, so
		/// the result has the same length as the input.
		/// </summary>
		public static List<U> CastType<T, U> (this List<T> list) where U : class
		{
			return list.Map<T, U> ((e) => e as U);
		}

		public static List<(T, U)> Zip<T, U>(this List<T> list, List<U> that)
		{
            var result = new List<(T, U)>();
            // Pairs items only up to the shorter list's length; the extra items of the longer list
            // are dropped.
            var count = Math.Min(list.Count, that.Count);

            for(var i = 0; i < count; ++i)
            {
                result.Add((list[i], that[i]));
            }
            return result;
		}

		/// <summary>
		/// Pads the shorter side with the given fillers: [1, 2, 3] zipped with [x] and fillers (0,
		/// y) gives (1, x), (2, y), (3, y).
		/// </summary>
		public static List<(T, U)> ZipAll<T, U>(this List<T> list, List<U> that, T t, U u)
		{
            var result = new List<(T, U)>();
            var count = Math.Min(list.Count, that.Count);

            for (var i = 0; i < count; ++i)
            {
                result.Add((list[i], that[i]));
            }

            if(list.Count > count)
            {
                for (var i = count; i < list.Count; ++i)
                {
                    result.Add((list[i], u));
                }
            }
            else if(that.Count > count)
            {
                for (var i = count; i < that.Count; ++i)
                {
                    result.Add((t, that[i]));
                }
            }

            return result;
		}

		/// <summary>
		/// Returns true when no element fails the predicate, so an empty list yields true.
		/// </summary>
		public static bool ForAll<T>(this List<T> list, Func<T, bool> predicate)
		{
			return !list.Exists((t) => !predicate(t));
		}

		public static List<T> Flatten<T>(this List<List<T>> list)
		{
			return FXCore.Util.Flatten(list);
		}

		public static List<T> Reversed<T>(this List<T> list)
		{
			var result = new List<T>(list);
			result.Reverse();
            return result;
		}
	}
}
