/*
 * Base for queues that keep Actions in one ActionQueue, where each subclass decides how
 * Enqueue(Action) schedules them. The generic overloads only wrap an argument or a result into an
 * Action.
 */
using System;

namespace Zentevik.Platform
{
    public abstract class FunctionQueue
    {
        protected ActionQueue Functions
        {
            get { return _functions; }
        }
        private readonly ActionQueue _functions = new ActionQueue(); 

        public abstract void Enqueue(Action function);

        public void Enqueue<T>(Action<T> function, T argument)
        {
            Enqueue(() => function(argument));
        }

        public void Enqueue<T>(Func<T> function, Action<T> callback)
        {
            Enqueue(() => { 
                T result = function();
                callback(result);
            });
        }

        /// <summary>
        /// The result is computed where the queue runs the action. The callback then goes through
        /// MethodHelper.SafeInvoke, which posts it to control's context and skips it once control
        /// is disposed.
        /// </summary>
        public void Enqueue<T>(Func<T> function, Action<T> callback, ISafeSynchronizable control)
        {
            Enqueue(() => { 
                T result = function();
                MethodHelper.SafeInvoke<EventArgs>(control, (sender, args) => callback(result), null, null);
            });
        }

        /// <summary>
        /// Clear and Count lock on the ActionQueue itself, which is the same object
        /// LastWinsFunctionQueue locks on.
        /// </summary>
        public void Clear()
        {
            lock (Functions)
                Functions.Clear();
        }

        public Int64 Count
        {
            get { lock (Functions) return Functions.Count; }
        }
    }
}
