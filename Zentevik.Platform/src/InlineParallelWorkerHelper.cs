/*
 * Runs parallel-work requests one after another on the calling thread, in the collection's
 * enumeration order. An exception from action stops the loop and reaches the caller.
 */
using System;
using System.Collections.Generic;


namespace Zentevik.Platform
{
    public class InlineParallelWorkerHelper: ParallelWorkerHelper
    {
        public override void DoWork<T>(Action<T> action, ICollection<T> arguments)
        {
            // Execute the specified callbacks in the current thread
            foreach (T arg in arguments)
                action(arg);
        }

        /// <summary>
        /// timeOutInMs is not used; the work simply runs inline.
        /// </summary>
        public override void DoWork<T>(Action<T> action, ICollection<T> arguments, Int32? timeOutInMs)
        {
            DoWork<T>(action, arguments);
        }

        public override Dictionary<T, TResult> DoWork<T, TResult>(Func<T, TResult> action, ICollection<T> arguments)
        {
            Dictionary<T, TResult> Results = new Dictionary<T, TResult>();

            // Results are keyed by argument, so a duplicate argument keeps only its last computed
            // value.
            DoWork<T>((T arg) => Results[arg] = action(arg), arguments);

            return Results;
        }
    }
}
