using System;
using System.Threading;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    /// <summary>
    /// Class for queuing and processing functions on a dedicated thread.
    /// </summary>
    public class DedicatedFunctionQueue : FunctionQueue, IDisposable
    {
        #region Data

        private readonly ThreadHelper _threadHelper;
        /// <summary>
        /// Set to false only in Dispose. After that, Enqueue throws and the worker loop ends.
        /// </summary>
        private bool _isRunning = true;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs and starts the dedicated queue
        /// </summary>
        /// <param name="name">The thread name.</param>
        /// <permission cref="PermissionHolder.NoPermission">This constructor requires no special permission</permission>
        public DedicatedFunctionQueue(string name) : this(name, ApartmentState.MTA)
        {
        }

        /// <summary>
        /// Constructs and starts the dedicated queue
        /// </summary>
        /// <param name="name">The thread name.</param>
        /// <param name="apartmentState">apartment type</param>
        /// <permission cref="PermissionHolder.NoPermission">This constructor requires no special permission</permission>
        public DedicatedFunctionQueue(string name, ApartmentState apartmentState) : this(name, apartmentState, ComponentResolver.Resolve<ThreadHelper>())
        {
        }

        /// <summary>
        /// Constructor that will start a dedicated thread to process enqueued functions
        /// </summary>
        /// <param name="name">The thread name.</param>
        /// <param name="apartmentState">apartment type</param>
        /// <param name="threadHelper">thread helper.</param>
        /// <permission cref="PermissionHolder.NoPermission">This constructor requires no special permission</permission>
        public DedicatedFunctionQueue(string name, ApartmentState apartmentState, ThreadHelper threadHelper)
        {
            _threadHelper = threadHelper;
            // The worker thread starts here and runs ProcessFunctions until the queue is disposed.
            _threadHelper.Start(name, ProcessFunctions, null, apartmentState);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Adds an action to the dedicated thread queue and signals the thread to run queued actions.
        /// </summary>
        /// <param name="function">Function or action to queue.</param>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public override void Enqueue(System.Action function)
        {
            if (!_isRunning)
            {
                throw new System.InvalidOperationException("A function was enqueued on a thread that is no longer running.");
            }

            lock (Functions)
            {
                Functions.Enqueue(function);
                // Wakes the worker if it is waiting in ProcessFunctions. The pulse has to be sent
                // while the lock on Functions is held.
                Monitor.Pulse(Functions);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Monitor functions and process.
        /// </summary>
        /// <param name="obj">Not used.</param>
        private void ProcessFunctions(object obj)
        {
            while (_isRunning)
            {
                System.Action function = null;

                lock (Functions)
                {
                    // A single Wait is enough for this one worker, because Enqueue pulses only
                    // after adding an item, so the queue is not empty on wake.
                    if (Functions.Count == 0)
                    {
                        Monitor.Wait(Functions);
                    }

                    function = Functions.Dequeue();
                }

                // Runs outside the lock, so Enqueue from other threads or from the function itself
                // is not blocked.
                function();
            }
        }

        #endregion

        #region Implement IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            // The finalizer path does nothing.
            if (!isCalledByUser)
                return;
            lock (Functions)
            {
                if (_isRunning)
                {
                    // Functions still pending are dropped, not run.
                    Functions.Clear();
                    // The no-op wakes a waiting worker so it can see _isRunning as false and exit.
                    // It must be queued before the flag is cleared, since Enqueue throws
                    // otherwise. Re-entering the lock on Functions is allowed because Monitor is
                    // reentrant.
                    Enqueue(() => { });
                    _isRunning = false;
                }
            }
        }

        #endregion
    }
}
