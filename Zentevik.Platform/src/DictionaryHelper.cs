/*
 * Extension methods that split, merge, hash and edit dictionaries in place. Split builds its
 * chunks lazily from each entry's position in enumeration order. RemoveWhereValue first gathers
 * the keys whose values match, then hands them to RemoveByKeys. GetOrCreateValue and TryAdd return
 * a flag that tells the caller whether the key was already there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zentevik.Platform
{
    public static class DictionaryHelper
    {
        public static IEnumerable<Dictionary<TKey, TValue>> Split<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, int groupSize)
        {
            // Chunk numbers come from each item's position in enumeration order; with
            // groupSize 3, items 0 to 2 form group 0 and items 3 to 5 form group 1.
            IEnumerable<IGrouping<int, KeyValuePair<TKey, TValue>>> chunks = dictionary
                .Select((x, i) => new KeyValuePair<int, KeyValuePair<TKey, TValue>>(i, x))
                .GroupBy(p => p.Key / groupSize, p => p.Value);
            IEnumerable<Dictionary<TKey, TValue>> dicts = chunks.Select(x =>
            {
                Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
                foreach (KeyValuePair<TKey, TValue> kvp in x)
                {
                    // Keys within one chunk come from a single dictionary, so they are unique and
                    // the indexer never overwrites an earlier entry.
                    dict[kvp.Key] = kvp.Value;
                }
                return dict;
            });
            // Nothing runs until the result is enumerated, and positions are numbered afresh
            // on each pass, so enumerating the result again gives the same groups.
            return dicts;
        }

        public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> source, Dictionary<TKey, TValue> update)
        {
            foreach (KeyValuePair<TKey, TValue> kvp in update)
            {
                // A key found in both dictionaries takes the value from update. Keys found only in
                // source keep their values.
                source[kvp.Key] = kvp.Value;
            }
        }

        public static int CalculateHashCode<TKey, TValue>(this IDictionary<TKey, TValue> dict)
        {
            int hashCode = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in dict)
            {
                // Adding the per-pair hashes does not depend on enumeration order, so two
                // dictionaries with the same pairs give the same result.
                hashCode += kvp.Key.GetHashCode() + kvp.Value.GetHashCode();
            }

            return hashCode;
        }

        public static bool GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, out TValue value)
            where TValue : new()
        {
            // Returns true when the key already exists. Otherwise a new TValue is stored under the
            // key, and false tells the caller that it was just created.
            if (dict.TryGetValue(key, out value)) return true;

            value = new TValue();
            dict.Add(key, value);
            return false;
        }

        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            // An existing key keeps its current value, and the method returns false.
            if (dict.ContainsKey(key))
                return false;

            dict.Add(key, value);
            return true;
        }

        public static void RemoveByKeys<TKey, TValue>(this IDictionary<TKey, TValue> dict, IEnumerable<TKey> keys)
        {
            foreach (TKey key in keys)
            {
                // Keys missing from the dictionary are skipped, because Remove just returns false
                // for them.
                dict.Remove(key);
            }
        }

        public static void RemoveWhereValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, Predicate<TValue> predicate)
        {
            // ToList collects every matching key before anything is removed, because changing the
            // dictionary during its own enumeration would throw.
            var keysToRemove = dict
                .Where(kvp => predicate(kvp.Value))
                .Select(kvp => kvp.Key)
                .ToList();
            dict.RemoveByKeys(keysToRemove);
        }
    }
}
