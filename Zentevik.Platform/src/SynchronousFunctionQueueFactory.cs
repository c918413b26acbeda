/*
 * Lets a MultiThreadPoolFunctionQueue be built from SynchronousFunctionQueue instances, each
 * created with the same executeOnQueue flag and recorded in _queues.
 */
using System.Collections.Generic;

namespace Zentevik.Platform
{
    public class SynchronousFunctionQueueFactory : ThreadPoolFunctionQueueFactory
    {
        private readonly bool _executeOnQueue;

        private readonly List<SynchronousFunctionQueue> _queues;

        /// <summary>
        /// Each call yields a new queue; none is reused.
        /// </summary>
        public override ThreadPoolFunctionQueue Create()
        {
            SynchronousFunctionQueue newQueue = new SynchronousFunctionQueue(_executeOnQueue);
            _queues.Add(newQueue);
            return newQueue;
        }

        public SynchronousFunctionQueueFactory(bool executeOnQueue)
        {
            _executeOnQueue = executeOnQueue;
            _queues = new List<SynchronousFunctionQueue>();
        }
    }
}
