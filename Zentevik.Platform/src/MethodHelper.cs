/*
 * Runs delegates on thread-pool tasks and delivers event handlers on the SynchronizationContext of
 * targets that implement ISafeSynchronizable. The AsyncInvoke and AsyncCallbackInvoke overloads
 * wrap the handler in a MyThread.DoTask call and hand it to the shared MethodHelperTaskFactory.
 * That factory starts the task, chains any continuation and attaches UnhandledExceptionHandler to
 * each task, so faults are rethrown on a DedicatedFunctionQueue. The SafeInvoke overloads walk a
 * delegate's invocation list, posting to the target's context when it is not the current one, and
 * check IsDisposed only when the delegate actually runs.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Zentevik.iX.DependencyInjection;


namespace Zentevik.Platform
{
	public class MethodHelper: IComponentResolvable
	{
        /// <summary>
        /// There is one factory for the whole process, so every async call shares the same
        /// exception handler and its single DedicatedFunctionQueue.
        /// </summary>
        private static readonly MethodHelperTaskFactory _factory = new MethodHelperTaskFactory();

        /// <summary>
        /// The continuation c is not run directly. It is wrapped so that each of its targets is
        /// dispatched through SafeInvoke(Action), and it runs only if the action completed without
        /// fault or cancellation.
        /// </summary>
        private static void StartNew(Action action, Action c)
        {
            Action continuation = null;

            if (c != null)
                continuation = () => SafeInvoke(c);

            _factory.StartNew(action, continuation);
        }

        /// <summary>
        /// This path posts to the target's context without the IsHandleCreated check used by the
        /// generic SafeInvoke. Targets that are not ISafeSynchronizable, including static methods
        /// with a null Target, run synchronously on the current thread.
        /// </summary>
        private static void SafeInvoke(Action h)
        {
            foreach (Action del in h.GetInvocationList())
            {
                Action dCopy;
                Object target = del.Target;
                ISafeSynchronizable singleTarget = target as ISafeSynchronizable;

                if (singleTarget != null)
                {
                    SynchronizationContext context = singleTarget.SynchronizationContext;

                    if (context != SynchronizationContext.Current)
                    {
                        dCopy = del;
                        context.Post(_ => TryInvoke(singleTarget, dCopy),
                                null);
                    }
                    else
                    {
                        TryInvoke(singleTarget, del);
                    }
                }
                else
                    del();
            }
        }

        /// <summary>
        /// IsDisposed is read just before the delegate runs, so a post that arrives after the
        /// target was disposed is dropped silently.
        /// </summary>
        private static void TryInvoke<T>(ISafeSynchronizable synchronizable, EventHandler<T> h, Object sender, T eventArgs) where T : EventArgs
        {
            if (!synchronizable.IsDisposed)
                h(sender, eventArgs);
        }

        private static void TryInvoke(ISafeSynchronizable synchronizable, Action h)
        {
            if (!synchronizable.IsDisposed)
                h();
        }

		/// <summary>
		/// This overload passes no exception handler and no continuation. Any exception escaping
		/// the task reaches the UnhandledExceptionHandler.
		/// </summary>
		public static void AsyncInvoke(MethodInvokerEventHandler method)
		{
			AsyncCallbackInvoke(method, null);
		}

		public virtual void AsyncInvoke(MethodInvokerEventHandler h, ExceptionEventHandler exHandler)
		{
			AsyncCallbackInvoke(h, exHandler, null);
		}

		/// <summary>
		/// exHandler is forwarded to MyThread.DoTask, and c runs afterwards only when the task ran
		/// to completion.
		/// </summary>
		public virtual void AsyncCallbackInvoke(MethodInvokerEventHandler h, ExceptionEventHandler exHandler, Action c)
		{
			StartNew(() => MyThread.DoTask(h, exHandler), c);
		}

		public static void AsyncCallbackInvoke(MethodInvokerEventHandler h, Action c)
		{
			StartNew(() => MyThread.DoTask(h), c);
		}

		/// <summary>
		/// The body matches the instance AsyncInvoke&lt;T1&gt; below. The false flag makes use of
		/// it a compiler warning rather than an error.
		/// </summary>
		[Obsolete("MethodHelper.StaticAsyncInvoke should not be used.  Consider using MethodHelper.AsyncInvoke", false)]
		public static void StaticAsyncInvoke<T1>(MethodInvokerEventHandler<T1> h, T1 obj1, ExceptionEventHandler<T1> exHandler)
		{
            StartNew(() => MyThread.DoTask(h, obj1, exHandler), null);
		}

		public virtual void AsyncInvoke<T1>(MethodInvokerEventHandler<T1> h, T1 obj1, ExceptionEventHandler<T1> exHandler)
		{
            StartNew(() => MyThread.DoTask(h, obj1, exHandler), null);
		}

		public static void AsyncInvoke<T1>(MethodInvokerEventHandler<T1> h, T1 obj1)
		{
			AsyncCallbackInvoke(h, obj1, null);
		}

		public static void AsyncCallbackInvoke<T1>(MethodInvokerEventHandler<T1> h, T1 obj1, Action c)
		{
			StartNew(() => MyThread.DoTask(h, obj1), c);
		}

		public static void AsyncInvoke<T1, T2>(MethodInvokerEventHandler<T1, T2> h, T1 obj1, T2 obj2)
		{
			AsyncCallbackInvoke(h, obj1, obj2, null);
		}

		public static void AsyncCallbackInvoke<T1, T2>(MethodInvokerEventHandler<T1, T2> h, T1 obj1, T2 obj2, Action c)
		{
			StartNew(() => MyThread.DoTask(h, obj1, obj2), c);
		}

		public static void AsyncInvoke<T1, T2, T3>(MethodInvokerEventHandler<T1, T2, T3> h, T1 obj1, T2 obj2, T3 obj3)
		{
			AsyncCallbackInvoke(h, obj1, obj2, obj3, null);
		}

		public static void AsyncCallbackInvoke<T1, T2, T3>(MethodInvokerEventHandler<T1, T2, T3> h, T1 obj1, T2 obj2, T3 obj3, Action c)
		{
			StartNew(() => MyThread.DoTask(h, obj1, obj2, obj3), c);
		}

		public static void AsyncInvoke<T1, T2, T3, T4>(MethodInvokerEventHandler<T1, T2, T3, T4> h, T1 obj1, T2 obj2, T3 obj3, T4 obj4)
		{
			AsyncCallbackInvoke(h, obj1, obj2, obj3, obj4, null);
		}

		public static void AsyncCallbackInvoke<T1, T2, T3, T4>(MethodInvokerEventHandler<T1, T2, T3, T4> h, T1 obj1, T2 obj2, T3 obj3, T4 obj4, Action c)
		{
			StartNew(() => MyThread.DoTask(h, obj1, obj2, obj3, obj4), c);
		}

		public static void AsyncInvoke<T1, T2, T3, T4, T5>(MethodInvokerEventHandler<T1, T2, T3, T4, T5> h, T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5)
		{
			AsyncCallbackInvoke(h, obj1, obj2, obj3, obj4, obj5, null);
		}

		public static void AsyncCallbackInvoke<T1, T2, T3, T4, T5>(MethodInvokerEventHandler<T1, T2, T3, T4, T5> h, T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5, Action c)
		{
			StartNew(() => MyThread.DoTask(h, obj1, obj2, obj3, obj4, obj5), c);
		}

		/// <summary>
		/// A null handler does nothing. For an ISafeSynchronizable target in another context, the
		/// delegate is posted only if IsHandleCreated is true; otherwise that delegate is skipped
		/// without error while the rest of the list still runs.
		/// </summary>
		public static void SafeInvoke<T>(EventHandler<T> h, Object sender, T eventArgs) where T: EventArgs
		{
            if (h == null)
                return;

            foreach (EventHandler<T> del in h.GetInvocationList())
            {
                EventHandler<T> dCopy;
                Object target = del.Target;
                ISafeSynchronizable singleTarget = target as ISafeSynchronizable;

                if (singleTarget != null)
                {
                    SynchronizationContext context = singleTarget.SynchronizationContext;

                    if (context != SynchronizationContext.Current)
                    {
                        if (singleTarget.IsHandleCreated)
                        {
	                        dCopy = del;
	                        context.Post(_ => TryInvoke(singleTarget, dCopy, sender, eventArgs),
	                                     null);
                        }
                    }
                    else
                    {
                        TryInvoke(singleTarget, del, sender, eventArgs);
                    }
                }
                else
                    del(sender, eventArgs);
            }
		}

		/// <summary>
		/// Adapts a parameterless Action to the EventHandler form, passing null for both sender and
		/// arguments.
		/// </summary>
		public static void SafeInvoke(ISafeSynchronizable control, Action action)
		{
            SafeInvoke<EventArgs>(control, (sender, args) => action(), null, null);
		}

		/// <summary>
		/// Every delegate is routed through control's context, whatever its own Target is. The
		/// context is read once before the loop, and the disposal of control, not of each target,
		/// decides whether a delegate runs.
		/// </summary>
		public static void SafeInvoke<T>(ISafeSynchronizable control, EventHandler<T> h, Object sender, T eventArgs) where T: EventArgs
		{
            if (h == null)
                return;

            SynchronizationContext context = control.SynchronizationContext;
            foreach (EventHandler<T> del in h.GetInvocationList())
            {
                if (context != SynchronizationContext.Current)
                {
                    EventHandler<T> dCopy = del;
                    context.Post(_ => TryInvoke(control, dCopy, sender, eventArgs),
                                 null);
                }
                else
                {
                    TryInvoke(control, del, sender, eventArgs);
                }
            }
		}
	}


    // Inner class for a task factory which wraps the exceptions in tasks by the caller.
    // This class establishes the UnhandledException logics;
    internal class MethodHelperTaskFactory
    {
        // The base TaskFactory class object.
        private readonly TaskFactory _factory = new TaskFactory();

        // The object which implements the monitor task
        private readonly UnhandledExceptionHandler _handler;

        // Constructor, takes the unhandled exception handler as input.
        public MethodHelperTaskFactory ( UnhandledExceptionHandler unhandledExceptionHandler )
        {
            _handler = unhandledExceptionHandler;
        }

        // Constructor with default handler.
        public MethodHelperTaskFactory () : this ( new UnhandledExceptionHandler() )
        {
        }

        // Similar to the StartNew of TaskFactory, that will monitor the action and 
        // continuation passed.
        public virtual void StartNew(Action action, Action c)
        {
            // The action is queued on the default scheduler at once. The task is never awaited, so
            // callers never see its result or exception.
            Task task = _factory.StartNew(action);

            if (c != null)
            {
                // A faulted or cancelled action cancels this continuation, so c is skipped. The
                // continuation is monitored on its own because c itself can throw.
                Task taskWithCont = task.ContinueWith(_ => c(), TaskContinuationOptions.OnlyOnRanToCompletion);
                _handler.Monitor(taskWithCont);
            }

            // The original task is monitored even when a continuation exists, so a fault in action
            // is still reported.
            _handler.Monitor(task);
        }
    }


    // Inner class for implementing the logic of handling unhandled exception for the Tasks.
    // No unhandled exception for the tasks should be left out unchecked.
    //
    // This inner class establishes the unknown unhandled exception & wait logic.
    internal class UnhandledExceptionHandler
    {
        // Queue for processing the UnhandledException actions.
        private readonly FunctionQueue _queue;

        // Constructor , uses the default queue.
        public UnhandledExceptionHandler () : this ( new DedicatedFunctionQueue ( "UnhandledExceptionHandler" ) )
        {
        }

        // Constructor , uses the queue object passed.
        public UnhandledExceptionHandler ( FunctionQueue queue )
        {
            _queue = queue;
        }

        // Method to monitor the task sent:
        //    continue the task with action to be executed when task throws a unhandled exception.
        public virtual void Monitor ( Task task )
        {
            // The continuation runs only when the task faulted; completed or cancelled tasks
            // produce nothing.
            task.ContinueWith ( OnUnhandledException , TaskContinuationOptions.OnlyOnFaulted );
        }

        // Enqueues the unhandled exception handling operation into the queue.
        private void OnUnhandledException ( Task task )
        {
            // task.Wait on a faulted task rethrows its exception wrapped in AggregateException.
            // Queuing it moves the failure onto the queue's own execution, where it is observed
            // rather than left unobserved on the task.
            _queue.Enqueue ( task.Wait );
        }
    }
}
