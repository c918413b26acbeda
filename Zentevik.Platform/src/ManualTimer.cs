/*
 * Wraps a TimerEx so callers can start, stop and rearm it through one object and receive its ticks
 * through this class's own Tick event, with this object as sender. Every call that touches the
 * inner timer takes the same lock, and after disposal Start, Stop and both Rearm overloads return
 * without doing anything.
 */
using System;

namespace Zentevik.Platform
{
    /// <summary>
    /// This class provide ITimer implementation to triggger the tick event incrementally this enable
    /// the caller to get the timer tick notification only then timer event percolated. This play an 
    /// important rule in controlling the repetitive time interval and timeout.
    /// </summary>
    /// <exclude />
    public class ManualTimer : ITimer, IDisposable
    {
        /// <summary>
        /// Serializes the timer calls with Dispose, so no call can reach the inner timer while it
        /// is being disposed.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Set only under the lock, right after the inner timer is disposed.
        /// </summary>
        private bool _isDisposed;

        private readonly TimerEx _timer;

        public ManualTimer(EventHandler<GenericEventArgs<object>> timerCallback, int dueTimeInMs, object data)
            : this(timerCallback, new TimerEx(null, data, -1, dueTimeInMs))
        {
        }

        public ManualTimer(EventHandler<GenericEventArgs<object>> timerCallback, int dueTimeInMs) :
            this(timerCallback, dueTimeInMs, null)
        {
        }

        public ManualTimer(EventHandler<GenericEventArgs<object>> timerCallback) :
            this(timerCallback, -1, null)
        {
        }

        public ManualTimer() :
            this(null)
        {
        }

        /// <summary>
        /// The callback is not handed to TimerEx; it is attached to this class's Tick, so it fires
        /// through OnTimerTick.
        /// </summary>
        public ManualTimer(EventHandler<GenericEventArgs<object>> timerCallback, TimerEx timer)
        {
            _timer = timer;
            _timer.Tick += OnTimerTick;
            if (timerCallback != null)
            {
                Tick += timerCallback;
            }
        }
        public virtual void Start()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _timer.Start();
            }
        }

        public virtual void Stop()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _timer.Stop();
            }
        }

        public virtual void Rearm()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                // Reuses the due time the inner timer already holds, such as the dueTimeInMs given
                // to the constructor.
                _timer.Change(-1, _timer.DueTimeInMs);
            }
        }

        public virtual void Rearm(int dueTimeInMs)
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _timer.Change(-1, dueTimeInMs);
            }
        }

        public virtual bool IsRunning
        {
            get
            {
                lock (_lock)
                {
                    return _timer.IsRunning;
                }
            }
        }

        private void OnTimerTick(object sender, GenericEventArgs<object> e)
        {
            // Fire receives the Tick delegate as read at this moment, so handlers added or removed
            // during a tick apply only to later ticks.
            DelegateHelper.Fire(Tick, this, e);
        }
        
        public virtual event EventHandler<GenericEventArgs<object>> Tick;

        /// <summary>
        /// With false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            // Dispose managed objects
            if (isCalledByUser)
            {
                lock (_lock)
                {
                    if (_isDisposed)
                        return;

                    // Because the flag is checked first under the lock, a second Dispose returns
                    // early and the inner timer is disposed only once.
                    _timer.Dispose();
                    _isDisposed = true;
                }
            }
        }
        // Do not change or add overloaded Dispose methods.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
