using System.Collections.Generic;
using System.Linq;

namespace Zentevik.Platform
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Splits a collection into it's components list with the provided size
        /// </summary>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        /// <param name="collection"><see cref="List{T}"/> to be splitted</param>
        /// <param name="size">The maximum size of the chunk to be returned</param>
        /// <returns>the splitted list collection</returns>
        public static List<List<T>> Split<T>(List<T> collection, int size)
        {
            var chunks = new List<List<T>>();
            // Ceiling division: 10 items with size 3 give 3 + 1 = 4 chunks of 3, 3, 3 and 1. A
            // size of 0 throws DivideByZeroException, and an empty list gives no chunks.
            var chunkCount = collection.Count / size;

            if (collection.Count % size > 0) chunkCount++;

            for (var i = 0; i < chunkCount; i++)
                chunks.Add(collection.Skip(i * size).Take(size).ToList());

            return chunks;
        }

        /// <summary>
        /// Returns <c>True</c> if the given collection is empty.
        /// </summary>
        /// <param name="thisObj">The collection to test for empty state.</param>
        /// <returns>Whether or not the given collection is empty.</returns>
        public static bool IsEmpty<T>(this ICollection<T> thisObj)
        {
            // Calling this on null throws NullReferenceException; use IsNullOrEmpty when null is
            // possible.
            return thisObj.Count == 0;
        }

        /// <summary>
        /// Returns <c>True</c> if the given collection is <c>null</c> or empty.
        /// </summary>
        /// <param name="thisObj">The collection to test for empty state.</param>
        /// <returns>Whether or not the given collection is empty.</returns>
        public static bool IsNullOrEmpty<T>(this ICollection<T> thisObj)
        {
            if (thisObj == null) return true;

            return thisObj.Count == 0;
        }

        /// <summary>
        /// Indicates whether or not this collection contains all values in the supplied collection.
        /// </summary>
        /// <remarks>
        /// This method utilizes equality defined by the current <see cref="ICollection{T}"/>.
        /// </remarks>
        /// <param name="source">The current collection being requested.</param>
        /// <param name="other">Any enumerable collection.</param>
        /// <returns>
        /// True if all elements in the specified collection are elements in the current collection.
        /// </returns>
        public static bool ContainsAll<T, TOther>(this ICollection<T> source, IEnumerable<TOther> other) where TOther : T
        {
            // A null sequence is treated like an empty one, so every element counts as contained.
            if (other == null) return true;

            foreach (var rValue in other)
                if (!source.Contains(rValue))
                    return false;

            return true;
        }

        /// <summary>
        /// Iterates over the source collection adding all values into the target collection.
        /// </summary>
        /// <typeparam name="T">Type of the target collection</typeparam>
        /// <typeparam name="TOther">Type of the source collection</typeparam>
        /// <param name="target">The target collection.</param>
        /// <param name="source">The source collection.</param>
        public static void AddAll<T, TOther>(this ICollection<T> target, IEnumerable<TOther> source)
            where TOther : T
        {
            // A null source adds nothing.
            if (source == null) return;

            foreach (var value in source) target.Add(value);
        }

        /// <summary>
        /// Inserts at index, or appends when the index is past the end.
        /// </summary>
        public static void InsertOrAdd<T>(this IList<T> list, int index, T item)
        {
            if (index < list.Count)
                list.Insert(index, item);
            else
                list.Add(item);
        }

        /// <summary>
        /// Moves the item at from to position to, shifting the items between.
        /// </summary>
        public static void MoveItem<T>(this IList<T> list, int from, int to)
        {
            var item = list[from];
            list.RemoveAt(from);
            list.Insert(to, item);
        }
    }
}
