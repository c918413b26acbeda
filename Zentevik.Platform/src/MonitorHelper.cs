using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    using System;
    using System.Threading;

    /// <summary>
    /// Hands out MonitorEx handles over Monitor locks on caller-supplied objects. Every overload
    /// waits a bounded time, so a lock that is never released ends as an exception or a null
    /// instead of a hang.
    /// </summary>
    public class MonitorHelper: IComponentResolvable
    {
        /// <summary>
        /// Default wait used by Enter(object) when no timeout is given.
        /// </summary>
        private const int LockTimeoutInSecs = 5;

        /// <summary>
        /// This property controls whether MonitorEx calls will try to capture additional diagnostic info which can be
        /// helpful but is also expensive.
        /// </summary>
        /// <remarks>
        /// Default is false so expensive diagnostic code is skipped. Can be overwritten by subclasses.
        /// "Virtual" because MonitorHelper can be subclassed by Test Code, and can't be made non-virtual without
        /// modifying that code. "Virtual" is safer and less surprising than "New", so virtual is used.
        /// </remarks>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Virtual needed for testing")]
        public virtual bool EnableDiagnosticInfo { get; set; }

        /// <summary>
        /// This methods basically does following two steps in sync.
        /// 1. It obtains an exclusive lock on specified object (if it is not already taken by another thread)
        ///    so that rest of the code (e.g. same lines of lock (obj) { ....}) block can be executed in sync with others.
        /// 2. If lock is already taken by another thread, this thread waits until lock has been released (by the other thread)
        /// </summary>
        /// <param name="obj">Object that we want to obtain exclusive lock on.</param>
        /// <returns>Monitor object that will manage its release when it will get out of its scope. </returns>
        public virtual MonitorEx Enter(object obj)
        {
            return Enter(obj, LockTimeoutInSecs);
        }

        /// <summary>
        /// This methods basically does following two steps in sync.
        /// 1. It obtains an exclusive lock on specified object (if it is not already taken by another thread)
        ///    so that rest of the code (e.g. same lines of lock (obj) { ....}) block can be executed in sync with others.
        /// 2. If lock is already taken by another thread, this thread waits for specified time untill lock has been released (by the other thread)
        /// </summary>
        /// <param name="obj">Object that we want to obtain exclusive lock on.</param>
        /// <param name="timeout">Specified time to wait if lock is already taken by another thread. Note that if the lock is obtained within this time, other methods will not be
        /// executed after timeout, instead they will be executed as and when lock is obtained.
        /// </param>
        /// <returns>Monitor object that will manage its release when it will get out of its scope. </returns>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification="function will throw if obj is null")]
        public virtual MonitorEx Enter(object obj, TimeSpan timeout)
        {
            // A null lock target is reported as ExceptionEx before any Monitor call is made, so
            // callers see one exception type.
            if (obj == null)
            {
                const string message = "MonitorEx.Enter: Null Object Reference";
                var exp = new ExceptionEx(message);
                throw exp;
            }

            // The MonitorEx is built before the wait so that, on timeout, it can still be asked
            // which thread holds the lock. In this overload it also exists when the lock was not
            // taken.
            var monitor = new MonitorEx(obj);

            // On timeout this throws instead of returning null. Only the TryEnter overloads report
            // failure through a null result.
            if (!Monitor.TryEnter(obj, timeout))
            {
                string message;
                // Looking up the blocking thread is costly, so it runs only when diagnostics are
                // on. It runs only on the failure path.
                if (EnableDiagnosticInfo)
                {
                    var threadId = monitor.GetBlockingThreadId();

                    message = StringHelper.Format("Timed out while waiting for lock: Blocking Thread Id = {0} ", threadId);
                }
                else
                {
                    message = "Timed out while waiting for lock.";
                }

                var exp = new ExceptionEx(message);
                throw exp;
            }

            // Diagnostics are captured only after the lock is held, so what they record belongs to
            // the owning thread.
            if (EnableDiagnosticInfo)
            {
                monitor.CaptureDiagnosticInfo();
            }

            return monitor;
        }

        /// <summary>
        /// This methods basically does following two steps in sync.
        /// 1. It obtains an exclusive lock on specified object (if it is not already taken by another thread)
        ///    so that rest of the code (e.g. same lines of lock (obj) { ....}) block can be executed in sync with others.
        /// 2. If lock is already taken by another thread, this thread waits for specified time untill lock has been released (by the other thread)
        /// </summary>
        /// <param name="obj">Object that we want to obtain exclusive lock on.</param>
        /// <param name="timeoutInSeconds">Specified time in seconds to wait if lock is already taken by another thread. Note ThT if the lock is obtained within this time, other methods will not be
        /// executed after timeout, instead they will be executed as and when lock is obtained.
        /// </param>
        /// <returns>Monitor object that will manage its release when it will get out of its scope. </returns>
        public virtual MonitorEx Enter(object obj, int timeoutInSeconds)
        {
            // Seconds are converted with TimeSpan.FromSeconds. For example, 5 becomes a 00:00:05
            // wait.
            return Enter(obj, TimeSpan.FromSeconds(timeoutInSeconds));
        }

        /// <summary>
        ///This methods basically does following two steps in sync.
        /// 1. It obtains an exclusive lock on specified object (if it is not already taken by another thread)
        ///    and NOT waits if that is not possible so that rest of the code (e.g. same lines of lock (obj) { ....}) block can be executed in sync with others.
        /// 2. If lock is already taken by another thread, no waiting will occur and no code will be executed, returning false.
        /// </summary>
        /// <param name="obj">Object that we want to obtain exclusive lock on.</param>
        /// <returns>Monitor object that will manage its release when it will get out of its scope. Null if monitor could not be acquired.</returns>
        public virtual MonitorEx TryEnter(object obj)
        {
            if (obj == null)
            {
                const string message = "MonitorEx.Enter: Null Object Reference";
                var exp = new ExceptionEx(message);
                throw exp;
            }

            // This overload has no timeout and returns at once. A null result, not an exception,
            // means another thread holds the lock.
            if (!Monitor.TryEnter(obj))
            {
                return null;
            }

            // The MonitorEx is created only after the lock is taken, so a returned handle always
            // stands for a held lock.
            var monitor = new MonitorEx(obj);

            if (EnableDiagnosticInfo)
            {
                monitor.CaptureDiagnosticInfo();
            }

            return monitor;
        }

        /// <summary>
        ///This methods basically does following two steps in sync.
        /// 1. It obtains an exclusive lock on specified object (if it is not already taken by another thread)
        ///    and NOT waits if that is not possible so that rest of the code (e.g. same lines of lock (obj) { ....}) block can be executed in sync with others.
        /// 2. If lock is already taken by another thread, no waiting will occur and no code will be executed, returning false.
        /// </summary>
        /// <param name="obj">Object that we want to obtain exclusive lock on.</param>
        /// <param name="timeout">Specified time to wait if lock is already taken by another thread. Note that if the lock is obtained within this time, other methods will not be
        /// executed after timeout, instead they will be executed as and when lock is obtained.
        /// </param>
        /// <returns>Monitor object that will manage its release when it will get out of its scope. Null if monitor could not be acquired</returns>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification="function will throw if obj is null")]
        public virtual MonitorEx TryEnter(object obj, TimeSpan timeout)
        {
            if (obj == null)
            {
                const string message = "MonitorEx.Enter: Null Object Reference";
                var exp = new ExceptionEx(message);
                throw exp;
            }

            // Waits up to the timeout, then returns null instead of throwing as Enter does.
            if (!Monitor.TryEnter(obj, timeout))
            {
                return null;
            }

            var monitor = new MonitorEx(obj);

            if (EnableDiagnosticInfo)
            {
                monitor.CaptureDiagnosticInfo();
            }

            return monitor;
        }

        /// <summary>
        ///This methods basically does following two steps in sync.
        /// 1. It obtains an exclusive lock on specified object (if it is not already taken by another thread)
        ///    and NOT waits if that is not possible so that rest of the code (e.g. same lines of lock (obj) { ....}) block can be executed in sync with others.
        /// 2. If lock is already taken by another thread, no waiting will occur and no code will be executed, returning false.
        /// </summary>
        /// <param name="obj">Object that we want to obtain exclusive lock on.</param>
        /// <param name="timeoutInSeconds">Specified time in seconds to wait if lock is already taken by another thread. Note that if the lock is obtained within this time, other methods will not be
        /// executed after timeout, instead they will be executed as and when lock is obtained.</param>
        /// <returns>Monitor object that will manage its release when it will get out of its scope. Null if monitor could not be acquired</returns>
        public virtual MonitorEx TryEnter(object obj, int timeoutInSeconds)
        {
            // Seconds are converted the same way as in Enter, so 5 means a five-second wait.
            return TryEnter(obj, TimeSpan.FromSeconds(timeoutInSeconds));
        }
    }
}
