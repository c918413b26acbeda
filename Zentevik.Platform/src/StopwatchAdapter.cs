using System.Diagnostics;

namespace Zentevik.Platform
{
    /// <summary>
    /// A Stopwatch behind virtual members, so elapsed time can be replaced in tests.
    /// </summary>
    public class StopwatchAdapter
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public virtual long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;

        public virtual void Start()
        {
            _stopwatch.Start();
        }

        public virtual void Reset()
        {
            _stopwatch.Reset();
        }
    }

    public class StopwatchAdapterFactory
    {
        /// <summary>
        /// Returns a new adapter that is already running.
        /// </summary>
        public virtual StopwatchAdapter StartNew()
        {
            var stopwatch = new StopwatchAdapter();
            stopwatch.Start();
            return stopwatch;
        }
    }
}
