using System;
using System.Management;

namespace Zentevik.Platform
{
    /// <summary>
    /// Adaptor for real <c>ManagementObjectSearcher</c>. This design has been kept to perform the mock testing.
    /// </summary>
    public class ManagementObjectSearcherAdapter : IDisposable
    {
        private readonly ManagementObjectSearcher _managementObjectSearcher;

        protected virtual void Dispose(bool isCalledByUser)
        {
            // Dispose managed objects
            if (isCalledByUser)
            { 
                _managementObjectSearcher.Dispose();
            }
        }
        /// <summary>
        /// Takes ownership of the searcher, so disposing this adapter also disposes it.
        /// </summary>
        public ManagementObjectSearcherAdapter(ManagementObjectSearcher searcher)
        {
            _managementObjectSearcher = searcher;
        }
        /// <summary>
        /// Each call runs the query again and returns a new collection, which the caller must
        /// dispose.
        /// </summary>
        public virtual ManagementObjectCollection Get()
        {
            return _managementObjectSearcher.Get();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
