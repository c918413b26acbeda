/*
 * Wraps a mutex the caller has already acquired, so that disposing the wrapper releases and closes
 * it, while Close only drops the handle without releasing it.
 */
using System;
using System.Threading;

namespace Zentevik.Platform
{
    public class MutexEx : IDisposable
    {
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser == true)
            {
                this.Unlock();
            }
        }

        private Mutex _mutex;

        public MutexEx(Mutex mutex)
        {
            _mutex = mutex;
        }

        public void Unlock()
        {
            if (_mutex != null)
            {
                // ReleaseMutex requires the calling thread to own the mutex, so Unlock must run on
                // the thread that acquired it.
                _mutex.ReleaseMutex();
                _mutex.Close();
                // With the field cleared, any later Unlock, Close or Dispose does nothing.
                _mutex = null;
            }
        }

        public void Close()
        {
            if (_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
