using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// Generic FixedSizeQueue
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FixedSizeQueue<T> : Queue<T>
    {
        private readonly int _capacity = 0;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="capacity">Sets the fixed capacity of the queue</param>
        public FixedSizeQueue(int capacity) : base(capacity)
        {
            _capacity = capacity;
        }

        /// <summary>
        /// Overriden Enqueue.
        /// </summary>
        /// <returns></returns>
        public T Enqueue(T obj)
        {
            // Adding first lets Count briefly go one past capacity, and the oldest item is dropped
            // right after.
            base.Enqueue(obj);
            if (Count > _capacity)
            {
                // The returned value is the evicted item; default(T) means nothing was evicted,
                // but it cannot be told apart from an evicted default value.
                return Dequeue();
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns the fixed capacity of the queue
        /// </summary>
        public int Capacity
        {
            get { return _capacity; }
        }
    }
}
