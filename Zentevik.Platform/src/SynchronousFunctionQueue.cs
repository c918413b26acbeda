/*
 * Holds actions until Run executes them on the calling thread instead of dispatching them to the
 * thread pool; with executeOnQueue set, each Enqueue runs everything queued so far at once.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.Platform {
	public class SynchronousFunctionQueue : ThreadPoolFunctionQueue
	{
		private readonly object _lock1 = new object();

        private readonly List<Action> _queuedActions = new List<Action>();

        private readonly bool _executeOnQueue;

        public SynchronousFunctionQueue() : this(false) { }

        public SynchronousFunctionQueue(bool executeOnQueue)
        {
            _executeOnQueue = executeOnQueue;
        }

        public void Run()
        {
            List<Action> actions;

            lock (_lock1)
            {
                // Copies and clears under the lock, then runs outside it, so actions can enqueue
                // more work, which waits for the next Run; if one throws, the rest of the copy are
                // skipped and are no longer queued.
                actions = new List<Action>(_queuedActions);
                _queuedActions.Clear();
            }

            actions.ForEach(x => x());
        }

        public override void Enqueue(Action function)
        {
            lock (_lock1)
            {
                _queuedActions.Add(function);
            }

            if (_executeOnQueue)
            {
                Run();
            }
        }

        public int QueuedItems
        {
            get
            {
                lock (_lock1)
                {
                    return _queuedActions.Count;
                }
            }
        }
    }
}
