using System;
using System.Collections.Generic;
using System.Threading;

namespace Zentevik.Platform
{
    /// <summary>
    /// Signature for the Enqueue Delegate
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="proposedItem"></param>
    /// <param name="currentItem"></param>
    /// <returns></returns>
    public delegate TValue ChooseItemToEnqueueDelegate<TValue>(TValue proposedItem, TValue currentItem);

    /// <summary>
    /// This is a blocking queue that will allow for automatic cancellation
    ///  of old events. Also, when replacing an item in the queue, the item will
    ///  move to the HEAD of the queue.
    /// This means that when Enqueueing items with different keys, items will be dequeued
    ///  in the order of the most recently enqueued. In this way, newer events take priority
    ///  in the queue even if they are redundantly-keyed.
    /// When Enqueueing items with the same key, the queue will replace the item in the queue with
    ///  the newly-enqueued one, and ignore the old one. This feature can be used for scenarios where 
    ///  older items hold no merit over near-term items for the processing of the event.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class LatestItemBlockingQueue<TKey, TValue>
    {
        /// <summary>
        /// Each key appears in _queue at most once, and exactly the keys in _queue have an entry in
        /// _dictionary; all access is done under _lock1.
        /// </summary>
        private readonly Queue<TKey> _queue = new Queue<TKey>();
        private readonly int _maxQueueSize;
        private readonly object _lock1 = new object();
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
        private bool _isCancelled = false;

        /// <summary>
        /// Constructs a latest-item blocking queue with a maximun queue size of int.MaxValue
        /// </summary>
        public LatestItemBlockingQueue(int maxQueueSize = int.MaxValue)
        {
            if (maxQueueSize < 1)
            {
                throw new ArgumentOutOfRangeException("maxQueueSize", "Maximum Queue size must be between 1 and int.MaxValue");
            }
            _maxQueueSize = maxQueueSize;
        }


        /// <summary>
        /// Enqueue a value with an associated key, subject to the subsequent actions:
        ///  1. Enqueue will cancel the processing of any existing item with 
        ///  an equal key
        ///  2. Enqueue will update the most-recent item in the queue in the case of multiple equally keyed
        ///  values being added
        ///  3. Enqueue will fail if the queue is already full
        /// </summary>
        /// <param name="key">Identifying key for the passed value</param>
        /// <param name="proposedItem">Value being added to the queue</param>
        /// <param name="itemToEnqueueDelegate">Optional delegate to choose custom logic for enqueueing</param>
        public void Enqueue(TKey key, TValue proposedItem, ChooseItemToEnqueueDelegate<TValue> itemToEnqueueDelegate = null)
        {
            lock (_lock1)
            {

                // This check runs before the key lookup, so a full queue rejects even a
                // replacement for a key that is already queued, whereas TryEnqueue accepts that
                // case.
                if (_queue.Count >= _maxQueueSize)
                {
                    throw new InvalidOperationException(
                        "Maximum queue size has been reached - no more data can be added to the queue");
                }

                if (_isCancelled)
                {
                    throw new InvalidOperationException(
                        "Queue was canceled - no more data can be added to the queue");
                }

                TValue currentItem;
                // A key that is already queued keeps its original place in the queue, and only its
                // value is replaced.
                if (!_dictionary.TryGetValue(key, out currentItem))
                {
                    //Add assures that there is no duplicate key
                    _queue.Enqueue(key);
                }

                // When the key is new, currentItem is default(TValue) when it reaches the
                // delegate.
                _dictionary[key] = itemToEnqueueDelegate != null ? itemToEnqueueDelegate(proposedItem, currentItem) : proposedItem;
                // Wakes any Dequeue calls waiting in Monitor.Wait on the empty queue.
                Monitor.PulseAll(_lock1);
            }


        }

        /// <summary>
        /// TryEnqueue a value with an associated key, subject to the same rules as Enqueue,
        /// except instead of throwing an excetpion if the Queue is full, it returns a boolean indicating
        /// whether or not the item was successfully enqueued.
        /// </summary>
        /// <param name="key">Identifying key for the passed value</param>
        /// <param name="item">Value being added to the queue</param>
        public bool TryEnqueue(TKey key, TValue item)
        {
            lock (this._lock1)
            {
                if (this._isCancelled)
                {
                    throw new InvalidOperationException(
                        "Queue was canceled - no more data can be added to the queue");
                }

                //if the max queue size has been surpassed, then do not remove any existing valued - 
                //exit and return a boolean value indicating failure
                if (this._queue.Count >= this._maxQueueSize)
                {
                    //Dictionary.Contains check
                    if (!_dictionary.ContainsKey(key))
                    {
                        //Exit!!!
                        return false;
                    }
                }
                else
                {
                    //Add assures that there is no duplicate key
                    if (!_dictionary.ContainsKey(key))
                    {
                        _queue.Enqueue(key);
                    }
                }

                _dictionary[key] = item;
                Monitor.PulseAll(_lock1);
            }

            return true;
        }

        /// <summary>
        /// Dequeues the next item in the queue, removing all other items with the same
        /// key. Blocks until new data is available or the queue is cancelled.
        /// </summary>
        /// <returns>Most-recently-enqueued item in the queue, except in the case of Cancelation, a null value will
        /// be returned</returns>
        public TValue Dequeue()
        {
            lock (_lock1)
            {
                if (_isCancelled)
                {
                    return default(TValue);
                }

                try
                {
                    // A loop rather than an if, because a woken waiter must check again whether
                    // another consumer has already taken the item.
                    while (this._queue.Count == 0)
                    {
                        Monitor.Wait(_lock1);
                        // Cancel pulses the waiters, so they return default instead of waiting
                        // again.
                        if (this._isCancelled)
                        {
                            return default(TValue);
                        }
                    }
                    // Removing the key from both collections together keeps the key and dictionary
                    // entry in step.
                    var nextKey = _queue.Dequeue();
                    var nextItem = _dictionary[nextKey];
                    _dictionary.Remove(nextKey);

                    return nextItem;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the Capacity of the queue
        /// </summary>
        public int MaxQueueSize
        {
            get { lock (_lock1) { return _maxQueueSize; } }
        }

        /// <summary>
        /// Cancels the queue and awakens any Dequeue action, allowing it to exit.
        /// </summary>
        public void Cancel()
        {
            lock (_lock1)
            {
                _isCancelled = true;
                Monitor.PulseAll(_lock1);
            }

        }

        /// <summary>
        /// Gets a boolean value indicating whether the queue is full.
        /// </summary>
        public bool IsQueueFull
        {
            get
            {
                lock (_lock1)
                {
                    return _queue.Count >= _maxQueueSize;
                }
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the queue has been canceled. 
        /// </summary>
        public bool IsQueueCanceled
        {
            get { lock (_lock1) { return _isCancelled; } }
        }

        /// <summary>
        /// Checks whether or not the queue currently contains an item associated with the passed key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Contains(TKey key)
        {
            lock (_lock1)
            {
                // Searching the queue is linear in its size; the key set of _dictionary holds the
                // same keys.
                return _queue.Contains(key);
            }
        }

        /// <summary>
        /// Returns the number of outstanding/unprocessed events.
        /// </summary>
        public int Count
        {
            get { lock (_lock1) { return _queue.Count; } }
        }
    }
}
