/*
 * Keeps a one-to-one map between keys and values in two dictionaries, one from key to value and
 * one from value back to key, so lookups work in either direction. Each mutating member changes
 * both maps under one lock so they stay inverses of each other, which means values must be unique
 * just as keys are. Key lookups, enumeration, count and copying read the forward map, while
 * ContainsValue and TryGetKey read the reverse map.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    public sealed class BidirectionalDictionary<TKey, TValue> : IDictionary<TKey, TValue>

    {
        private readonly Dictionary<TKey, TValue> _forward = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Holds every forward pair inverted; it has exactly the same entries as the forward map.
        /// </summary>
        private readonly Dictionary<TValue, TKey> _reverse = new Dictionary<TValue, TKey>();
        /// <summary>
        /// Guards both maps together so no caller sees one updated without the other.
        /// </summary>
        private readonly object _lock1 = new object();


        #region IEnumerable Interface

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            lock (_lock1)
            {
                return _forward.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (_lock1)
            {
                return _forward.GetEnumerator();
            }
        }

        #endregion

        #region Add methods

        public void Add(TKey key, TValue value)
        {
            lock (_lock1)
            {
                // The value is checked before either map changes. A duplicate key then throws from
                // the forward Add before the reverse Add runs, so a failed Add leaves both maps
                // untouched.
                if (_reverse.ContainsKey(value))
                    throw new ArgumentException("An item with the same value has already been added.");
                _forward.Add(key, value);
                _reverse.Add(value, key);
            }
        }

        public void Add(KeyValuePair<TKey, TValue> kvp)
        {
            Add(kvp.Key, kvp.Value);
        }

        #endregion

        #region Remove methods

        public bool Remove(TKey key)
        {
            lock (_lock1)
            {
                // A missing key returns false before either map is touched.
                TValue value;
                if (!_forward.TryGetValue(key, out value))
                    return false;
                // The reverse map is keyed by the value just found, so both maps lose the same
                // pair.
                var removed = _reverse.Remove(value);

                removed |= _forward.Remove(key);

                return removed;
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> kvp)
        {
            lock (_lock1)
            {
                // Only a pair that is present as given is removed, from both maps together.
                TValue value;
                // The value is compared with the default equality comparer, so a matching key with
                // a different value returns false and removes nothing.
                if (!_forward.TryGetValue(kvp.Key, out value) || !EqualityComparer<TValue>.Default.Equals(value, kvp.Value))
                    return false;
                var removed = _forward.Remove(kvp.Key);

                removed |= _reverse.Remove(kvp.Value);

                return removed;
            }
        }

        #endregion

        #region Contains methods

        public bool ContainsKey(TKey key)
        {
            lock (_lock1)
            {
                return _forward.ContainsKey(key);
            }
        }

        public bool ContainsValue(TValue value)
        {
            lock (_lock1)
            {
                return _reverse.ContainsKey(value);
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> kvp)
        {
            lock (_lock1)
            {
                TValue value;
                if (_forward.TryGetValue(kvp.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, kvp.Value))
                    return true;
            }
            return false;
        }

        #endregion

        #region TryGetValue methods

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_lock1)
            {
                return _forward.TryGetValue(key, out value);
            }
        }

        public bool TryGetKey(TValue value, out TKey key)
        {
            lock (_lock1)
            {
                return _reverse.TryGetValue(value, out key);
            }
        }

        #endregion

        public void Clear()
        {
            lock (_lock1)
            {
                _forward.Clear();
                _reverse.Clear();
            }
        }

        public bool IsEmpty()
        {
            lock (_lock1)
            {
                // Resolves to the CollectionHelper extension, which tests Count == 0.
                return _forward.IsEmpty();
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] kvpArray, int index)
        {
            lock (_lock1)
            {
                ((ICollection<KeyValuePair<TKey, TValue>>)_forward).CopyTo(kvpArray, index);
            }
        }

        public int Count
        {
            get
            {
                lock (_lock1)
                {
                    return _forward.Count;
                }
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                lock (_lock1)
                {
                    return _forward.Keys;
                }
            }
        }

        public ICollection<TValue> Values
        {
            get
            {

                lock (_lock1)
                {
                    return _forward.Values;
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (_lock1)
                {
                    return _forward[key];
                }
            }
            set
            {
                lock (_lock1)
                {
                    TValue oldValue;
                    TKey existingKey;
                    // A value may be reassigned to the key that already owns it, but not taken
                    // from another key. With {1→"a"}, setting this[2] = "a" throws because the
                    // existing key 1 differs from 2.
                    if (_reverse.TryGetValue(value, out existingKey) && !EqualityComparer<TKey>.Default.Equals(existingKey, key))
                        throw new ArgumentException("An item with the same value has already been added.");
                    // The old value's reverse entry is dropped before the new pair is written.
                    // Otherwise a stale entry would still map it to this key. With {1→"a"},
                    // setting this[1] = "b" removes "a"→1 and then writes 1→"b" and "b"→1.
                    if (_forward.TryGetValue(key, out oldValue))
                        _reverse.Remove(oldValue);
                    _forward[key] = value;
                    _reverse[value] = key;
                }
            }
        }

        public bool IsReadOnly => false;
    }
}
