/*
 * Runs a delegate taking up to five arguments and passes any exception it throws to a handler
 * instead of letting it propagate. Every overload captures its arguments in a closure and ends in
 * the two-argument DoTask, which calls the delegate synchronously on the calling thread. Overloads
 * without a handler use LogException, which writes to the Exception log category.
 */
using System;

namespace Zentevik.Platform
{
    /// <summary>
    /// Runs a handler on the calling thread. An exception it throws goes to the given exception
    /// handler, or without one is logged, so it never escapes the worker thread.
    /// </summary>
    public static class MyThread
    {
        /// <summary>
        /// Id of the calling thread.
        /// </summary>
        public static uint UnmanagedId
        {
            // The managed thread id, cast to uint.
            get { return (uint)Environment.CurrentManagedThreadId; }
        }

        private static void LogException(Exception ex)
        {
            Log.Exception.Err("Exception caught in MyThread.DoTask: {0}", ex);
        }

        public static void DoTask(MethodInvokerEventHandler h)
        {
            DoTask(h, LogException);
        }

        public static void DoTask(MethodInvokerEventHandler h, ExceptionEventHandler exHandler)
        {
            try
            {
                h();
            }
            catch (Exception ex)
            {
                // An exception thrown by exHandler itself is not caught and reaches the caller.
                exHandler(ex);
            }
        }

        public static void DoTask<T1>(MethodInvokerEventHandler<T1> h, T1 obj1)
        {
            DoTask(() => h(obj1), LogException);
        }

        public static void DoTask<T1>(MethodInvokerEventHandler<T1> h, T1 obj1, ExceptionEventHandler<T1> exHandler)
        {
            // The handler receives the same argument as the task, so it can tell which item
            // failed.
            DoTask(() => h(obj1), ex => exHandler(ex, obj1));
        }

        public static void DoTask<T1, T2>(MethodInvokerEventHandler<T1, T2> h, T1 obj1, T2 obj2)
        {
            // The arguments are captured when DoTask is called. The two- to five-argument
            // overloads take no custom handler and always log.
            DoTask(() => h(obj1, obj2), LogException);
        }

        public static void DoTask<T1, T2, T3>(MethodInvokerEventHandler<T1, T2, T3> h, T1 obj1, T2 obj2, T3 obj3)
        {
            DoTask(() => h(obj1, obj2, obj3), LogException);
        }

        public static void DoTask<T1, T2, T3, T4>(MethodInvokerEventHandler<T1, T2, T3, T4> h, T1 obj1, T2 obj2, T3 obj3, T4 obj4)
        {
            DoTask(() => h(obj1, obj2, obj3, obj4), LogException);
        }

        public static void DoTask<T1, T2, T3, T4, T5>(MethodInvokerEventHandler<T1, T2, T3, T4, T5> h, T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5)
        {
            DoTask(() => h(obj1, obj2, obj3, obj4, obj5), LogException);
        }
    }
}
