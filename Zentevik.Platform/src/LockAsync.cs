using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Zentevik.Platform
{
    /// <summary>
    /// Async comaptible mutex lock.
    /// </summary>
    public class LockAsync 
    {
        /// <summary>
        /// Flags if locked is taken by someone.
        /// </summary>
        private volatile bool _isTaken;

        /// <summary>
        /// Waitqueue where new tasks goes while lock is not available.
        /// </summary>
        private readonly WaitQueueAsync<IDisposable> _queue;

        /// <summary>
        /// Mutex for locking access to the type internal variables.
        /// </summary>
        private readonly object _mutex = new object();


        /// <summary>
        /// One of the two different states of a lock.
        /// Releases the lock to consumer on dispose.
        /// </summary>
        private class LockRelease : IDisposable
        {
            /// <summary>
            /// Delegate callback to release to the managing lock object.
            /// </summary>
            private readonly Action _release;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="release">Release callback.</param>
            public LockRelease (Action release)
            {
                _release = release;
            }

            /// <summary>
            /// Dispose the LockRelease object.
            /// </summary>
            public void Dispose()
            {
                _release();
            }
        }


        /// <summary>
        /// Releases a lock.
        /// </summary>
        private void ReleaseLock ()
        {
            // Release and acquire share _mutex, so a requester cannot see _isTaken false while the
            // lock is being handed to a waiter.
            lock (_mutex)
            {
                if (_queue.IsEmpty)
                    _isTaken = false;
                else
                {
                    // Pass the lock to the consumer
                    _queue.Dequeue(new LockRelease (ReleaseLock));
                }
            }
        }


        /// <summary>
        /// Get the lock async.
        /// </summary>
        /// <param name="cancellationToken">Task cancellation token.</param>
        /// <returns>Task with releaser when acquired.</returns>
        private Task<IDisposable> ObtainLockAsync (CancellationToken cancellationToken = default(CancellationToken))
        {
            // Taking the lock or joining the queue is one atomic step under _mutex, which avoids a
            // lost wakeup with ReleaseLock.
            lock (_mutex)
            {
                if (!_isTaken)
                {
                    _isTaken = true;
                    // The uncontended path completes synchronously, so awaiting it does not yield.
                    return Task.FromResult((IDisposable) new LockRelease (ReleaseLock));
                }

                // The returned task completes when ReleaseLock hands this waiter a LockRelease;
                // the waiter must dispose it to pass the lock on.
                return _queue.Enqueue(_mutex, cancellationToken);
            }
        }

        /// <summary>
        /// Internal constructor.
        /// </summary>
        /// <param name="queue">Waitq queue.</param>
        internal LockAsync (WaitQueueAsync<IDisposable> queue)
        {
            _queue = queue;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public LockAsync () : this (new WaitQueueAsync<IDisposable>())
        {
        }

        /// <summary>
        /// Request lock async.
        /// </summary>
        /// <param name="cancellationToken">Task cancellation token.</param>
        /// <returns>Awaitable Disposable type that can resolve to a lock object when aquired.</returns>
        public AwaitableDisposable RequestAsync (CancellationToken cancellationToken = default(CancellationToken))
        {
            // Typical use is "using (await lockAsync.RequestAsync())"; disposing the result
            // releases the lock.
            return new AwaitableDisposable (ObtainLockAsync (cancellationToken));
        }
    }

    /// <summary>
    /// Awaitable IDisposable task.
    /// </summary>
    public class AwaitableDisposable
    {
        /// <summary>
        /// The task object.
        /// </summary>
        private readonly Task<IDisposable> _task;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="task">Task to wrap.</param>
        public AwaitableDisposable (Task<IDisposable> task)
        {
            _task = task;
        }

        /// <summary>
        /// Create an awaiter object from the task.
        /// </summary>
        /// <returns>TaskAwaiter.</returns>
        public TaskAwaiter<IDisposable> GetAwaiter ()
        {
            return _task.GetAwaiter();
        }

        /// <summary>
        /// Return the underlying task.
        /// </summary>
        /// <returns>The underlying task.</returns>
        public Task<IDisposable> AsTask ()
        {
            return _task;
        }
    }
}
