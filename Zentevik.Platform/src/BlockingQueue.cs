using System;
using System.Collections.Generic;
using System.Threading;

namespace Zentevik.Platform
{
    /// <summary>
    /// One monitor guards the queue: Dequeue waits on it, and Enqueue and Cancel pulse it.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly object _lock1 = new object();
        private bool _isCanceled;
        private readonly bool _isDistinct;
        private int _maxQueueSize = int.MaxValue;

        /// <summary>
        /// Blocking queue constructor
        /// </summary>
        /// <param name="isDistinct">flag that controls whether elements are distinct (not added if already exists in the queue)</param>
        /// <param name="maxQueueSize">maximum queue size</param>
        public BlockingQueue(bool isDistinct = false, int maxQueueSize = int.MaxValue)
        {
            // The limit must be at least 1; the default of int.MaxValue means there is in effect
            // no limit.
            if (maxQueueSize < 1)
            {
                throw new ArgumentOutOfRangeException("maxQueueSize", "Maximum Queue size must be between 1 and int.MaxValue");
            }
            _maxQueueSize = maxQueueSize;
            _isDistinct = isDistinct;
        }

        /// <summary>
        /// Maximum queue size
        /// </summary>
        public int MaxQueueSize
        {
            get
            {
                return _maxQueueSize;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("MaxQueueSize", "Maximum Queue size must be between 1 and int.MaxValue");
                }
                // Lowering the limit below Count keeps the items already queued; Enqueue throws
                // until the queue drains below the new limit.
                _maxQueueSize = value;
            }
        }

        /// <summary>
        /// Read-only flag indicates whether queue is full (current size reached the Maximum Queue Size
        /// </summary>
        public bool IsQueueFull
        {
            get
            {
                lock (_lock1)
                {
                    return (_queue.Count >= _maxQueueSize);
                }
            }
        }

        /// <summary>
        /// Read-only flag which indicates that the queue has been canceled (Cancel method was called)
        /// and no more data can be added
        /// </summary>
        public bool IsQueueCanceled
        {
            get
            {
                lock (_lock1)
                {
                    return _isCanceled;
                }
            }
        }

        /// <summary>
        /// Read-only current queue size
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock1)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Adds new element to the queue
        /// </summary>
        /// <param name="element">element to add</param>
        public void Enqueue(T element)
        {
            lock (_lock1)
            {
                // The distinct check runs first, so a duplicate is dropped silently even when the
                // queue is full or canceled. Contains scans the whole queue.
                if (_isDistinct && _queue.Contains(element)) return;

                // check queue size
                if (_queue.Count >= _maxQueueSize)
                {
                    // no more data can be added to the queue
                    throw new ExceptionEx("Maximum queue size has been reached - no more data can be added to the queue");
                }
                // Because the size check runs first, a queue that is both full and canceled
                // reports the size error.
                if (_isCanceled)
                {
                    // no more data can be added to the queue
                    throw new ExceptionEx("Queue was canceled - no more data can be added to the queue");
                }
                _queue.Enqueue(element);
                // PulseAll wakes every waiting Dequeue. Each one rechecks Count, so only as many
                // proceed as there are items.
                Monitor.PulseAll(_lock1);
            }
        }

        /// <summary>
        /// Takes the oldest element from the queue
        /// If there are no elements in the queue - the calling thread is blocked
        /// </summary>
        /// <returns>the oldest element from the queue</returns>
        public T Dequeue()
        {
            lock (_lock1)
            {
                // Once canceled, Dequeue returns default(T) even if items remain in the queue.
                if (_isCanceled)
                {
                    return default(T);
                }

                // A loop rather than an if, because a woken thread can find that another consumer
                // has already taken the item.
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_lock1);

                    // Cancel wakes the waiters, and they return default(T) instead of waiting
                    // again.
                    if (_isCanceled)
                    {
                        return default(T);
                    }
                }
                return _queue.Dequeue();
            }
        }

        /// <summary>
        /// Cancels the queue - no more data will be added to the queue
        /// and all waiting threads will be released and Dequeue method will return an empty value
        /// </summary>
        public void Cancel()
        {
            lock (_lock1)
            {
                _isCanceled = true;
                Monitor.PulseAll(_lock1);
            }
        }
    }
}
