using System;
using System.ServiceModel;
using System.Threading;

namespace Zentevik.Platform
{
    /// <summary>
    /// Wrap async proxy calls in a using block, and dispose on the creating thread, since the
    /// synchronization context is set per thread.
    /// </summary>
    public class ProxyContextRemover : IDisposable
    {
        private bool _isDisposed;
        private readonly OperationContext _operationContext;
        private readonly SynchronizationContext _syncContext;

        public ProxyContextRemover()
        {
            // Save current context
            _operationContext = OperationContext.Current;

            // Clear current context to avoid error messages on missing OperationContext due to async calls
            OperationContext.Current = null;

            // Save current sync context
            _syncContext = SynchronizationContext.Current;

            // Clear wpf sync context to avoid calling child thread resides in unstarted state exception.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        /// <summary>
        /// Restores only on explicit Dispose and only once, so a second call cannot overwrite
        /// contexts changed since.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (_isDisposed)
            {
                return;
            }
            if (isCalledByUser)
            {
                OperationContext.Current = _operationContext;
                SynchronizationContext.SetSynchronizationContext(_syncContext);
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
