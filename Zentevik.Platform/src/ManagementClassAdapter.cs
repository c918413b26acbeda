using System;
using System.Management;

namespace Zentevik.Platform
{
    /// <summary>
    /// Adaptor for real <c>ManagementClass</c>. This design has been kept to perform the mock testing.
    /// </summary>
    public class ManagementClassAdapter : IDisposable
    {
        private readonly ManagementClass _managementClass;
        
        protected virtual void Dispose(bool isCalledByUser)
        {
            // Dispose managed objects
            if (isCalledByUser)
            {
                _managementClass.Dispose();
                _managementClass.Dispose();
            }
        }

        /// <summary>
        /// Binds to the management class by name only. No query runs until GetInstances is called.
        /// </summary>
        public ManagementClassAdapter(string className)
        {
             _managementClass = new ManagementClass(className);
        }

        /// <summary>
        /// Virtual, so a subclass can return prepared results without querying the system.
        /// </summary>
        public virtual ManagementObjectCollection GetInstances()
        {
            // The returned collection is disposable and belongs to the caller.
            return _managementClass.GetInstances();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
