/*
 * Keeps the display on and the system awake for the life of an instance. The constructor asks
 * Windows for both, and Dispose or the finalizer writes back the execution state that was in
 * effect before.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.Platform
{
    public class DisplayKeepAlive : IDisposable
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern ExecutionStates SetThreadExecutionState(ExecutionStates flags);

        [Flags]
        private enum ExecutionStates : uint
        {
            AwayModeRequired = 0x00000040,
            Continuous = 0x80000000,
            DisplayRequired = 0x00000002,
            SystemRequired = 0x00000001
        }

        /// <summary>
        /// SetThreadExecutionState returns the state that was set before the call, so this holds
        /// what Dispose restores.
        /// </summary>
        private readonly ExecutionStates _previousExecutionState;

        private bool _isDisposed;

        ~DisplayKeepAlive()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            // Dispose can be reached from both Dispose() and the finalizer, and this flag limits
            // the restore to one call.
            if (_isDisposed)
                return;


            SetThreadExecutionState(_previousExecutionState);

            _isDisposed = true;
        }

        public DisplayKeepAlive()
        {
            // Continuous makes the request last until the next call that passes it, so the display
            // stays on until Dispose.
            _previousExecutionState = SetThreadExecutionState(ExecutionStates.Continuous | ExecutionStates.DisplayRequired | ExecutionStates.SystemRequired);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
