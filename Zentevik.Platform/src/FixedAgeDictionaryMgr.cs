using System;
using System.Collections;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// Each entry expires maxAge after it is added. A single timer is armed for the oldest entry,
    /// and the callback receives the value when that entry expires. _ageDictionary keeps insertion
    /// order, so index 0 is always the oldest entry.
    /// </summary>
    public class FixedAgeDictionaryMgr<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable
    {
        /// <summary>
        /// Dictionary of protected items
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Keep track of when items are added
        /// </summary>
        private readonly OrderedDictionary<StopwatchAdapter, TKey> _ageDictionary = new OrderedDictionary<StopwatchAdapter, TKey>();

        private bool _isDisposed;
        private readonly bool _canAddAfterRemoval;
        private readonly ManualTimer _timer;
        private readonly TimeSpan _maxAge;
        private readonly MethodInvokerEventHandler<TValue> _callback;
        private readonly StopwatchAdapterFactory _stopwatchAdapterFactory;

        /// <summary>
        /// Enumerator of the items
        /// </summary>
        /// <returns>enumerator of the items</returns>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            lock (_dictionary)
            {
                return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
            }
        }

        /// <summary>
        /// Reset timer
        /// </summary>
        private void Rearm()
        {
            // use the first updated item to reset the timer
            var oldest = _ageDictionary[0];
            // Callers must make sure at least one age entry exists. Time left for the oldest
            // entry: with maxAge at 60000 ms and 45000 ms elapsed, the timer is rearmed for 15000
            // ms. An overdue entry clamps to 0.
            var nextInterval = (int)(_maxAge.TotalMilliseconds - oldest.Key.ElapsedMilliseconds);
            if (nextInterval < 0)
            {
                nextInterval = 0;
            }
            _timer.Rearm(nextInterval);
        }

        /// <summary>
        /// Disposes of the shared timer.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            // A second Dispose does nothing.
            if (_isDisposed)
            {
                return;
            }

            // The timer is disposed here even when it was passed in through a constructor.
            if (isCalledByUser)
            {
                _timer.Dispose();
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Remove old items
        /// </summary>
        private void RemoveOldest()
        {
            // Every entry due within the tolerance is removed in the same tick, oldest first.
            while (TryRemoveOldest())
            {
                var oldest = _ageDictionary[0];
                // The age entry goes first. If the key has already been removed from _dictionary,
                // nothing else happens and no callback is made.
                _ageDictionary.Remove(oldest.Key);

                if (_dictionary.ContainsKey(oldest.Value))
                {
                    if (_callback != null)
                    {
                        // The callback runs inside the lock and before the entry is removed, so it
                        // still sees the value present. Other threads block until it returns.
                        _callback(_dictionary[oldest.Value]);
                    }
                    _dictionary.Remove(oldest.Value);
                }
            }
        }

        /// <summary>
        /// Checks whether the oldest element (i.e. the one that the timer was set for) is due for removal
        /// </summary>
        /// <returns>True if the oldest element expires within the tolerance</returns>
        private bool TryRemoveOldest()
        {
            if (_ageDictionary.Count <= 0)
            {
                return false;
            }

            var oldest = _ageDictionary[0];
            const int tolerance = 5000;//5000 ms tolerance
            var diff = (int)(_maxAge.TotalMilliseconds - oldest.Key.ElapsedMilliseconds);

            // Entries due within the next 5000 ms are removed now, so they can go up to 5 s early.
            // For example, with maxAge at 60 s an entry 56 s old (diff 4000) is removed in this
            // tick, which saves a separate timer tick for it.
            return (diff < tolerance);
        }

        /// <summary>
        /// When the timer expires delete old items
        /// </summary>
        private void OnTimerTick(object sender, GenericEventArgs<object> args)
        {
            // The same lock as the public members, so expiry never interleaves with Add, Remove or
            // the indexer.
            lock (_dictionary)
            {
                RemoveOldest();
                // Rearm reads index 0, so it runs only while entries remain; otherwise the timer
                // stays idle until the next Add.
                if (_ageDictionary.Count > 0)
                {
                    Rearm();
                }
            }
        }

        /// <summary>
        /// Constructor for a FixedAgeDictionaryMgr
        /// </summary>
        /// <param name="maxAge">Maximum amount of time to keep this item in the dictionary</param>
        /// <param name="callback">Callback to be invoked when the timer expires</param>
        /// <param name="canAddAfterRemoval">manages able to add the element after removal</param>
        public FixedAgeDictionaryMgr(TimeSpan maxAge, MethodInvokerEventHandler<TValue> callback, bool canAddAfterRemoval)
            : this(maxAge, callback, canAddAfterRemoval, new ManualTimer(), new StopwatchAdapterFactory())
        {
        }

        /// <summary>
        /// Re-adding a key after its removal is not allowed with this constructor.
        /// </summary>
        public FixedAgeDictionaryMgr(TimeSpan maxAge, MethodInvokerEventHandler<TValue> callback, ManualTimer timer)
            : this(maxAge, callback, false, timer, new StopwatchAdapterFactory())
        {
        }

        /// <summary>
        /// Constructor for a FixedAgeDictionaryMgr
        /// </summary>
        /// <param name="maxAge">Maximum amount of time to keep this item in the dictionary</param>
        /// <param name="callback">Callback to be invoked when the timer expires default not allowing to Add after removal</param>
        public FixedAgeDictionaryMgr(TimeSpan maxAge, MethodInvokerEventHandler<TValue> callback)
            : this(maxAge, callback, false)
        {
        }

        /// <summary>
        /// Constructor for a FixedAgeDictionaryMgr
        /// </summary>
        /// <param name="maxAge">Maximum amount of time to keep this item in the dictionary</param>
        /// <param name="callback">Callback to be invoked when the timer expires</param>
        /// <param name="canAddAfterRemoval">manages able to add the element after removal</param>
        /// <param name="timer">sets arm the timer based on this instance passed as input</param>
        /// <param name="stopwatchAdapterFactory">starts new <see cref="StopwatchAdapter"/> elapsing the time</param>
        public FixedAgeDictionaryMgr(TimeSpan maxAge, MethodInvokerEventHandler<TValue> callback, bool canAddAfterRemoval, ManualTimer timer, StopwatchAdapterFactory stopwatchAdapterFactory)
        {
            _maxAge = maxAge;
            _callback = callback;
            _timer = timer;
            _canAddAfterRemoval = canAddAfterRemoval;
            // The handler is attached here, but the timer is not armed until the first Add.
            _timer.Tick += OnTimerTick;
            _stopwatchAdapterFactory = stopwatchAdapterFactory;
        }

        /// <summary>
        /// Constructor for a FixedAgeDictionaryMgr
        /// </summary>
        /// <param name="maxAge">Maximum amount of time to keep this item in the dictionary</param>
        public FixedAgeDictionaryMgr(TimeSpan maxAge)
            : this(maxAge, null, false)
        {
        }


        /// <summary>
        /// Copy of the keys of the dictionary
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                lock (_dictionary)
                {
                    return CopyHelper.DeepCopy<ICollection<TKey>>(_dictionary.Keys);
                }
            }
        }

        /// <summary>
        /// Copy of the values of the dictionary
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                lock (_dictionary)
                {
                    return CopyHelper.DeepCopy<ICollection<TValue>>(_dictionary.Values);
                }
            }
        }

        /// <summary>
        /// Getter-setter which maintains threadsafe logic
        /// </summary>
        /// <param name="key">keys</param>
        /// <returns>values based on the keys</returns>
        public TValue this[TKey key]
        {
            get
            {
                lock (_dictionary)
                {
                    return _dictionary[key];
                }
            }
            set
            {
                lock (_dictionary)
                {
                    // Setting through the indexer adds no age entry. A new key stored this way
                    // never expires or reaches the callback, and replacing a value keeps the
                    // original age.
                    _dictionary[key] = value;
                }
            }
        }

        /// <summary>
        /// Add a new item.
        /// </summary>
        /// <param name="key">Items to add</param>
        /// <param name="value">value</param>
        public void Add(TKey key, TValue value)
        {
            lock (_dictionary)
            {
                // A duplicate key throws here, before any age entry is recorded.
                _dictionary.Add(key, value);
                // The new stopwatch starts the entry's age, and appending it keeps the age entries
                // ordered oldest first.
                _ageDictionary.Add(_stopwatchAdapterFactory.StartNew(), key);
                // Only the first entry arms the timer; later entries expire after the oldest one,
                // whose expiry rearms the timer for the next.
                if (_ageDictionary.Count == 1)
                {
                    Rearm();
                }
            }
        }

        /// <summary>
        /// Checks whether the provided key exists in the dictionary
        /// </summary>
        /// <param name="key">key to search</param>
        /// <returns>true if the key is present</returns>
        public bool ContainsKey(TKey key)
        {
            lock (_dictionary)
            {
                return _dictionary.ContainsKey(key);
            }
        }

        /// <summary>
        /// Allow items to be removed before they expire.
        /// </summary>
        /// <param name="key">key to be removed</param>
        /// <returns>true if the key has been removed</returns>
        public bool Remove(TKey key)
        {
            lock (_dictionary)
            {
                // Without this flag the old age entry stays until it expires. If the same key has
                // been added again in the meantime, that expiry removes the new entry and fires
                // the callback for it.
                if (_canAddAfterRemoval)
                {
                    _ageDictionary.Values.Remove(key);
                }
                return _dictionary.Remove(key);
            }
        }

        /// <summary>
        /// Adds new key-value pair in Dictionary
        /// </summary>
        /// <param name="item">key-value pair to be added</param>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }
        /// <summary>
        /// Clear of the Dictionary
        /// </summary>
        public void Clear()
        {
            lock (_dictionary)
            {
                // Age entries and the armed timer are left in place; at expiry those entries are
                // dropped without a callback unless their key has been added again.
                _dictionary.Clear();
            }
        }

        /// <summary>
        /// Check whether it has the key-value pair in Dictionary
        /// </summary>
        /// <param name="item">key-value pair to check</param>
        /// <returns>True if the key-value pair is found</returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (_dictionary)
            {
                foreach (var pair in _dictionary)
                {
                    // A linear scan; KeyValuePair equality compares both the key and the value.
                    if (pair.Equals(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="array">key-value pairs from the array</param>
        /// <param name="arrayIndex">dictionary index</param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Always throws, whatever the arguments.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes by the key of the key-value pair
        /// </summary>
        /// <param name="item">key-value pait to be removed</param>
        /// <returns>True if the key of the key-value pair is removed</returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Remove(item.Key);
        }

        /// <summary>
        /// Checkes wether the value exists in the dictionay
        /// </summary>
        /// <param name="key">key to be searched</param>
        /// <param name="value">value based on the key</param>
        /// <returns>True if the key-value is found in dictionary</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_dictionary)
            {
                return _dictionary.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Returns enumerator object 
        /// </summary>
        /// <returns>Dictionary enumerator</returns>
        public IEnumerator GetEnumerator()
        {
            lock (_dictionary)
            {
                return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
            }
        }

        /// <summary>
        /// Read-only flag indicates wether it is readonly
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Read-only flag indicates the count of the dictionary
        /// </summary>
        public int Count
        {
            get
            {
                lock (_dictionary)
                {
                    return _dictionary.Count;
                }
            }
        }

        /// <summary>
        /// Dispose the dictionary by calling the virtual dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
