using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zentevik.Platform
{
    /// <summary>
    /// this class can be used when you want to do a process by aggregating some similar small pieces
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TList"></typeparam>
    public class Aggregator<T, TList> : IDisposable  where TList : List<T>, new()
    {
        #region Data
        private ManualTimer _aggregationTimer;
        private readonly bool _cyclicRearm;
        private readonly int _threshold;
        private readonly MethodInvokerEventHandler<TList> _callback;
        private readonly object _lock1 = new object();
        private TList _list = new TList();
        private bool _disposed;
        /// <summary>
        /// Starts true, so anything passed to Aggregate is dropped until Start is called.
        /// </summary>
        private bool _isStopped = true;
        #endregion

        #region Public
        #region construction
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="callback">the code that will do the work</param>
        /// <param name="periodicityInMs">the periodicity on which the callback will be invoked</param>
        /// <param name="cyclicRearm">whether to automatically rearm the periodic timer or wait the aggregation completion </param>
        /// <param name="threshold">the threshold on which the callback will be invoked</param>
        public Aggregator(MethodInvokerEventHandler<TList> callback, int periodicityInMs = 15000, bool cyclicRearm = false, int threshold = int.MaxValue)
        {
            _aggregationTimer = new ManualTimer(OnAggregationTimerTick, periodicityInMs);
            _callback = callback;
            _cyclicRearm = cyclicRearm;
            // With the default of int.MaxValue the size trigger never fires, because a list count
            // cannot exceed it, so only the timer flushes.
            _threshold = threshold;
          }
        #endregion

        #region Public Functions

        /// <summary>
        /// add one item to the aggregation
        /// </summary>
        /// <param name="data"></param>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public virtual void Aggregate(T data)
        {
            List<T> list = new List<T>() { data };
            Aggregate(list);
        }

        /// <summary>
        /// add a list to the aggregation
        /// </summary>
        /// <param name="list"></param>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public virtual void Aggregate(List<T> list)
        {
            bool process = false;
            lock (_lock1)
            {
                if (_disposed || _isStopped)
                    return;

                _list.AddRange(list);
                // The check is strictly greater: with a threshold of 100 the flush happens when
                // the count reaches 101.
                if (_list.Count > _threshold)
                    process = true;
            }
            // Process runs outside the lock because it takes the lock itself and then runs the
            // callback unlocked, so other producers are not held up.
            if (process)
            {
                Process();
            }
        }

        /// <summary>
        /// Rearms the timer allowing a new Aggregation loop
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public void Start()
        {
            if (_disposed)
            {
                return;
            }
            lock (_lock1)
            {
                _aggregationTimer.Start();
                _isStopped = false;
            }
        }

        /// <summary>
        /// Stops the private member _aggregationTimer
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public void Stop()
        {
            if (_disposed)
                return;
            // Pending items are flushed before _isStopped is set, because Process returns without
            // flushing once stopped.
            Process();
            lock (_lock1)
            {
                _aggregationTimer.Stop();
                _isStopped = true;
            }

        }

        /// <summary>
        /// Clear the existing list content
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public void Clear()
        {
            lock (_lock1)
            {
                _list.Clear();
            }
        }

        /// <summary>
        /// Return the number of items in the aggregation list
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            lock (_lock1)
            {
                return _list.Count;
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
            if (_disposed)
                return;
            if (isCalledByUser)
            {
                lock (_lock1)
                {
                    if (_aggregationTimer != null)
                    {
                        // Stop flushes what is left before the timer is disposed. Taking _lock1
                        // again inside it is allowed because Monitor locks are reentrant.
                        Stop();
                        _aggregationTimer.Dispose();
                        _aggregationTimer = null;
                    }
                }
            }
            _disposed = true;
        }
        #endregion
        #endregion

        #region Private Functions

        private void OnAggregationTimerTick(object sender, GenericEventArgs<object> args)
        {
            Process();
        }

        private void Process()
        {
            if (_disposed)
                return;
            try
            {
                TList list = null;
                lock (_lock1)
                {
                    if (_isStopped)
                        return;
                    // The full list is swapped for a fresh one under the lock. The callback owns
                    // its batch, and new items go into the new list while it runs.
                    list = _list;
                    _list = new TList();
                    // In cyclic mode the timer is rearmed before the callback runs, so the next
                    // period does not wait for the callback to finish.
                    if (_cyclicRearm)
                        _aggregationTimer.Rearm();
                }

                // Empty batches never reach the callback.
                if (list.Count > 0)
                {
                    _callback(list);
                }
            }
            finally
            {
                lock (_lock1)
                {
                    // Otherwise the timer is rearmed only after the callback returns, and also
                    // when it throws, so a failing batch does not end later ticks. A stopped
                    // aggregator is never rearmed here.
                    if (!_isStopped && !_cyclicRearm)
                        _aggregationTimer.Rearm();
                }
            }
        }
        #endregion
    }
}
