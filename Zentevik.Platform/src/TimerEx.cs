using System;
using System.Threading;

namespace Zentevik.Platform
{
    /// <summary>
    /// A System.Threading.Timer that raises Tick with the data it was given. Times are taken in
    /// the order period, due time (the reverse of System.Threading.Timer); -1 means never. Start
    /// and Change arm the timer, Stop disarms it; IsRunning stays true after a one-shot tick until
    /// Stop is called.
    /// </summary>
    public class TimerEx : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private readonly object _data;
        private int _periodInMs;
        private int _dueTimeInMs;
        private bool _isRunning;
        private bool _isDisposed;

        public TimerEx() : this(null, null, Timeout.Infinite, Timeout.Infinite)
        {
        }

        /// <summary>
        /// A periodic timer whose first tick comes one period after Start.
        /// </summary>
        public TimerEx(EventHandler<GenericEventArgs<object>> handler, object data, int periodInMs)
            : this(handler, data, periodInMs, periodInMs)
        {
        }

        public TimerEx(EventHandler<GenericEventArgs<object>> handler, object data, int periodInMs, int dueTimeInMs)
        {
            _data = data;
            _periodInMs = periodInMs;
            _dueTimeInMs = dueTimeInMs;
            if (handler != null)
            {
                Tick += handler;
            }
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        public virtual event EventHandler<GenericEventArgs<object>> Tick;

        public virtual int DueTimeInMs
        {
            get { lock (_lock) return _dueTimeInMs; }
        }

        public virtual bool IsRunning
        {
            get { lock (_lock) return _isRunning; }
        }

        public virtual void Start()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _isRunning = true;
                _timer.Change(_dueTimeInMs, _periodInMs);
            }
        }

        public virtual void Stop()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _isRunning = false;
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Keeps the new times and arms the timer with them.
        /// </summary>
        public virtual void Change(int periodInMs, int dueTimeInMs)
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _periodInMs = periodInMs;
                _dueTimeInMs = dueTimeInMs;
                _isRunning = true;
                _timer.Change(dueTimeInMs, periodInMs);
            }
        }

        private void OnTimer(object state)
        {
            // A tick already on its way when the timer was stopped or disposed is dropped.
            if (!IsRunning || _isDisposed)
                return;

            DelegateHelper.Fire(Tick, this, new GenericEventArgs<object>(_data));
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                if (isCalledByUser)
                {
                    _timer.Dispose();
                }
                _isRunning = false;
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
