/*
 * Helpers for joining, hashing, chunking and checking sequences for duplicates. The string
 * overload of Chunk treats the string as a sequence of chars, hands it to the generic Chunk and
 * rebuilds each piece as a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zentevik.Platform
{
    public static class EnumerableExtensions
    {
        public static string ToString<T>(this IEnumerable<T> source, string separator)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentNullException("separator");
            }
            // Items equal to default(T) are dropped before joining, which means nulls for
            // reference types and zero for numbers. For example, ints 1, 0, 2 with "," give "1,2".
            var result = source.Where(n => !Equals(n, default(T))).Select(n => n.ToString()).ToArray();
            return string.Join(separator, result);
        }
        public static int GetElementsHashCode(this IEnumerable source)
        {
            int hash = 3;
            
            foreach (object item in source)
            {
                // The multiply-then-add step mixes in each item's position, so the same items in a
                // different order usually give a different hash.
                hash = hash * 314159 + item.GetHashCode();
            }

            return hash;
        }

        public static List<string> Chunk(this string data, int chunkSize)
        {
            List<string> result = new List<string>();
            foreach (var chunk in data.Chunk<char>(chunkSize))
            {
                result.Add(new string(chunk.ToArray()));
            }
            return result;
        }
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> data, int chunkSize)
        {
            // The source is copied once so GetRange can slice it. The last chunk holds whatever
            // remains: 7 items with chunkSize 3 give chunks of 3, 3 and 1.
            List<T> dataList = new List<T>(data);
            for (int offset = 0; offset < dataList.Count; )
            {
                int size = Math.Min(chunkSize, dataList.Count - offset);
                yield return dataList.GetRange(offset, size);
                offset += size;
            }
        }


        public static bool ContainsDuplicates<T, T1>(this IEnumerable<T> source, Func<T, T1> selector)
        {
            HashSet<T1> valuesSeen = new HashSet<T1>();
            // HashSet.Add returns false for a value already seen, and Any stops at the first such
            // value.
            return source.Any(t => !valuesSeen.Add(selector(t)));
        }

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            if (item != null)
            {
                // A null item yields an empty sequence rather than one that holds null.
                yield return item;
            }
        }

        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            foreach (T item in enumeration)
            {
                action(item);
            }
        }
    }
}
