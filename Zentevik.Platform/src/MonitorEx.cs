/*
 * Records lock ownership for diagnostics and releases a monitor held on a target object, for use
 * with a using block. The constructor only stores the target and does not enter the monitor, so
 * the caller must already hold it. CaptureDiagnosticInfo and ReleaseDiagnosticInfo keep per-thread
 * counts in one static map shared by all instances, and GetBlockingThreadId reads that map. Exit,
 * reached directly or through Dispose, releases the monitor and then removes this thread's entry.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Zentevik.Platform
{
    /// <summary>
    /// Extended class for Monitor
    /// </summary>
    public class MonitorEx : IDisposable
    {
        #region Construction

        /// <summary>
        /// parameterized constructor
        /// </summary>
        public MonitorEx(object obj)
        {
            _target = obj;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Shared by every instance and used as its own lock, so all reads and writes go through
        /// lock statements on it.
        /// </summary>
        private static readonly ObjectIntToIntDictionary _objectThreadLockingMap = new ObjectIntToIntDictionary();
        private object _target;
        /// <summary>
        /// Set only by CaptureDiagnosticInfo on this instance; until then, release and lookup skip
        /// the shared map.
        /// </summary>
        private bool _isDiagnosticEnabled = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// For diagnostics purpose only!
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public static ObjectIntToIntDictionary ThreadInfo
        {
            get { return _objectThreadLockingMap; }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Release the monitor.
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public void Exit()
        {
            if (_target != null)
            {
                // Monitor.Exit throws SynchronizationLockException if the current thread does not
                // hold the monitor on _target.
                Monitor.Exit(_target);
                ReleaseDiagnosticInfo();
                // Cleared last because ReleaseDiagnosticInfo looks up the map by _target; clearing
                // it also makes a second Exit or Dispose do nothing.
                _target = null;
            }
        }

        /// <summary>
        /// For diagnostics, returns the id of the blocking thread.
        /// </summary>
        /// <returns></returns>
        public int GetBlockingThreadId()
        {
            if (!_isDiagnosticEnabled)
            {
                // int.MinValue separates "diagnostics off" from 0, which means the target has no
                // entry.
                return int.MinValue;
            }
            lock (_objectThreadLockingMap)
            {
                UintToIntDictionary threadsMap;
                if (_objectThreadLockingMap.TryGetValue(_target, out threadsMap))
                {
                    foreach (uint key in threadsMap.Keys)
                    {
                        // Returns whichever key enumerates first; the checked cast throws
                        // OverflowException for an id above int.MaxValue.
                        int value = checked((int)key);
                        return value;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Captures diagnostic information.
        /// </summary>
        public void CaptureDiagnosticInfo()
        {
            _isDiagnosticEnabled = true;
            lock (_objectThreadLockingMap)
            {
                UintToIntDictionary threadsMap;
                if (!_objectThreadLockingMap.TryGetValue(_target, out threadsMap))
                {
                    threadsMap = new UintToIntDictionary();
                    _objectThreadLockingMap.Add(_target, threadsMap);
                }

                uint currentThreadId = MyThread.UnmanagedId;
                int threadUsageCount;
                if (!threadsMap.TryGetValue(currentThreadId, out threadUsageCount))
                {
                    // A thread's first capture stores 0, the default from the failed lookup, so a
                    // stored count equals captures minus one.
                    threadsMap.Add(currentThreadId, threadUsageCount);
                }
                else
                {
                    threadsMap[currentThreadId] = checked(threadUsageCount + 1);
                }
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
            if (isCalledByUser)
            {
                // A using block on this object therefore releases the monitor when it ends.
                Exit();
            }
        }

        #endregion

        #region Private Functions

        private void ReleaseDiagnosticInfo()
        {
            if (!_isDiagnosticEnabled)
            {
                return;
            }
            lock (_objectThreadLockingMap)
            {
                UintToIntDictionary threadsMap = _objectThreadLockingMap[_target];
                uint currentThreadId = MyThread.UnmanagedId;
                // Example: one capture stores 0 and one release gives -1, which removes the entry;
                // two captures store 1, and one release leaves 0 in place.
                int threadUsageCount = threadsMap[currentThreadId] = checked(threadsMap[currentThreadId] - 1);
                if (threadUsageCount == -1)
                {
                    threadsMap.Remove(currentThreadId);
                    if (threadsMap.Count == 0)
                    {
                        _objectThreadLockingMap.Remove(_target);
                    }
                }
            }
        }
        #endregion
    }
}
