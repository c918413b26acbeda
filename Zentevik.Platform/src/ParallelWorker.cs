/*
 * Runs one handler per item of a collection as background work, with at most a fixed number
 * running at once, and blocks until all have finished, a timeout passes or Cancel is called. Each
 * item gets a ResultInfo filled by the handler; a semaphore caps concurrency, a counter started at
 * the collection's Count falls as items finish, and its last decrement sets the event DoWork waits
 * on. Handler exceptions are gathered and rethrown together. ParallelWorkerHelper wraps this for
 * plain functions and actions over an argument collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    public class ParallelWorker<TCollection, TItem, T1, T2> : IDisposable, IWorker
		where TCollection : ICollection<TItem>
    {
        /// <summary>
        /// Set to the item count at construction and decremented once per finished or skipped item;
        /// only the decrement that reaches zero signals completion this way.
        /// </summary>
        private int _numberOfTasksPending;
        private readonly ManualResetEvent _allTasksComplete = new ManualResetEvent(false);
        private readonly int _workCount;
        private readonly ResultInfoList _results = new ResultInfoList();
        private readonly List<Exception> _exceptions = new List<Exception>();
        private bool _isCancelled;

        internal const int MaxConcurrentThreads = 30;
        private readonly Semaphore _semaphore;
        private readonly MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> _handler;
        private readonly TCollection _enumerable;
        private readonly T1 _param1;
        private readonly T2 _param2;
        private readonly object _lock = new object();
        private bool _isDisposed;
        private readonly int _timeOutInMs;
        /// <summary>
        /// 420000 ms, seven minutes; DoWork waits up to half of it, 210000 ms, for each free slot
        /// and the full amount for completion.
        /// </summary>
        private const int DefaultTimeOutInMs = 420000;
        private readonly MethodHelper _methodHelper;

        /// <summary>
        /// Frees the item's slot and then counts it as done; the disposed check under the lock
        /// keeps it from releasing a semaphore Dispose has already closed.
        /// </summary>
        private void OnTaskComplete()
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    _semaphore.Release();
                }
            }

            ProcessProgress();
        }

        private void ProcessProgress()
        {
            // After Cancel or Dispose, finished items no longer fire Progressing or move the
            // counter.
            if (_isCancelled || _isDisposed)
            {
                return;
            }
            DelegateHelper.Fire<StringEventArgs>(Progressing, this, new StringEventArgs(string.Empty));
            // With three items the counter goes 2, 1, 0, and only the call that reaches 0 sets the
            // event.
            if (Interlocked.Decrement(ref _numberOfTasksPending) != 0)
            {
                return;
            }

            lock (_lock)
            {
                if (!_isDisposed)
                {
                    _allTasksComplete.Set();
                }
            }
        }

        /// <summary>
        /// Marks the worker disposed under the same lock the completion path takes, so a late
        /// callback sees the flag before touching the handles; the handles are closed only when
        /// called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                _isDisposed = true;
                if (isCalledByUser)
                {
                    _allTasksComplete.Close();
                    _semaphore.Close();
                }
            }
        }

        private void OnExceptionOccurred(Exception ex, ResultInfo result)
        {
            // Handlers finish on different threads, so the shared list is locked; the item's
            // result is also marked failed with the exception text.
            lock (_exceptions)
            {
                _exceptions.Add(ex);
            }

            result.Status = ResultStatus.Failure;
            result.Details = $"An exception occurred {ex}";
        }

        public ParallelWorker(MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> handler,
            TCollection enumerable)
            : this(handler, enumerable, default(T1))
        {
        }

        public ParallelWorker(MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> handler,
            TCollection enumerable,
            T1 param1)
            : this(handler, enumerable, param1, default(T2))
        {
        }

        public ParallelWorker(MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> handler,
            TCollection enumerable,
            T1 param1,
            T2 param2)
            : this(handler, enumerable, param1, param2, MaxConcurrentThreads)
        {
        }

        public ParallelWorker(MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> handler,
            TCollection enumerable,
            T1 param1,
            T2 param2,
            int maxConcurrentThreads)
            : this(handler, enumerable, param1, param2, maxConcurrentThreads, null)
        {
        }

        public ParallelWorker(MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> handler,
            TCollection enumerable,
            T1 param1,
            T2 param2,
            int maxConcurrentThreads,
            int? timeOutInMs)
			: this(handler, enumerable, param1, param2, maxConcurrentThreads, timeOutInMs, ComponentResolver.Resolve<MethodHelper>())
        {
        }

        public ParallelWorker(MethodInvokerEventHandler<TItem, T1, T2, ResultInfo> handler,
            TCollection enumerable,
            T1 param1,
            T2 param2,
            int maxConcurrentThreads,
            int? timeOutInMs,
			MethodHelper methodHelper)
        {
            _handler = handler;
            _enumerable = enumerable;
            _param1 = param1;
            _param2 = param2;
            _timeOutInMs = timeOutInMs ?? DefaultTimeOutInMs;
            _methodHelper = methodHelper;
            // Starting full lets the first maxConcurrentThreads items start without waiting; a
            // value below 1 makes the Semaphore constructor throw.
            _semaphore = new Semaphore(maxConcurrentThreads, maxConcurrentThreads);

            _numberOfTasksPending = _workCount = enumerable.Count;
        }

        public event EventHandler<StringEventArgs> Progressing;

        /// <summary>
        /// Sets the completion event at once, so DoWork's final wait returns without waiting for
        /// items still running.
        /// </summary>
        public void Cancel()
        {
            _isCancelled = true;
            _allTasksComplete.Set();
        }

        public bool IsCancelRequested => _isCancelled;

        public int GetWorkCount()
        {
            return _workCount;
        }

        public int NumberOfTasksPending => _numberOfTasksPending;

        public ResultInfo Result => ResultInfo.Aggregate(_results);
        public ResultInfoList Results => _results;

		public void DoWork()
        {
            // Clears results and exceptions from an earlier run and unsignals the completion
            // event.
            _results.Clear();
            _exceptions.Clear();
            _allTasksComplete.Reset();
            var started = false;

            // An empty collection returns with no results and no waiting.
            if (_numberOfTasksPending == 0)
            {
                return;
            }

			foreach (var item in _enumerable)
			{
				var result = new ResultInfo();
				// Adding the result before dispatch keeps Results in item order with exactly one
				// entry per item.
				_results.Add(result);
                var halfTimeout = _timeOutInMs / 2; // should be more than enough for worker to actually start, so if not - we have a problem
                // If no slot frees within half the timeout the item is not run: its result is
                // marked Failure and it is counted as finished so the total can still reach zero.
                if (_semaphore.WaitOne(halfTimeout))
                {
                    // OnExceptionOccurred and OnTaskComplete are passed as the callbacks that
                    // record a failure and release the slot.
                    _methodHelper.AsyncCallbackInvoke(() => _handler(item, _param1, _param2, result),
						ex => OnExceptionOccurred(ex, result),
						OnTaskComplete);
                }
                else
                {
                    result.Status = ResultStatus.Failure;
                    ProcessProgress();
                }
			}
			// Waits the full timeout after the last dispatch; with the default the message would
			// report 420 seconds.
			started = _allTasksComplete.WaitOne(_timeOutInMs);

            if (!started)
            {
				throw new ExceptionEx(StringHelper.Format("Not all background tasks completed in the allotted time of {0} seconds", _timeOutInMs / 1000));
            }

            // Gathered exceptions are thrown together, even when other items succeeded.
            if (_exceptions.Count > 0)
            {
                throw new AggregateException($"{_exceptions.Count} background tasks threw exceptions", _exceptions);
            }
        }


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}

    public class ParallelWorkerHelper : IComponentResolvable
    {
        private readonly MethodHelper _methodHelper;

        public ParallelWorkerHelper() : this(ComponentResolver.Resolve<MethodHelper>())
        {
        }

        public ParallelWorkerHelper(MethodHelper methodHelper)
        {
            _methodHelper = methodHelper;
        }
        
        /// <summary>
        /// Collects each argument's return value in a dictionary keyed by that argument, locked
        /// because handlers run concurrently; a repeated argument keeps whichever value was written
        /// last.
        /// </summary>
        public virtual Dictionary<T, TResult> DoWork<T, TResult>(Func<T, TResult> action, ICollection<T> arguments)
        {
            Dictionary<T, TResult> results = new Dictionary<T, TResult>();

            using ParallelWorker<ICollection<T>, T, object, object> worker = new ParallelWorker<ICollection<T>, T, object, object>((arg, obj1, obj2, result) =>
            {
                TResult value = action.Invoke(arg);
                lock (results)
                {
                    results[arg] = value;
                }

                result.Status = ResultStatus.Success;
            }, arguments, null, null, ParallelWorker<ICollection<T>, T, object, object>.MaxConcurrentThreads, null, _methodHelper);

            worker.DoWork();

            return results;
        }

        public virtual void DoWork<T>(Action<T> action, ICollection<T> arguments)
        {
            DoWork(action, arguments, null);
        }

        /// <summary>
        /// A null timeout uses the worker's 420000 ms default; concurrency is capped at
        /// MaxConcurrentThreads.
        /// </summary>
        public virtual void DoWork<T>(Action<T> action, ICollection<T> arguments, int? timeOutInMs)
        {
            using ParallelWorker<ICollection<T>, T, object, object> worker = new ParallelWorker<ICollection<T>, T, object, object>((arg, obj1, obj2, result) =>
            {
                action.Invoke(arg);
                result.Status = ResultStatus.Success;
            }, arguments, null, null, ParallelWorker<ICollection<T>, T, object, object>.MaxConcurrentThreads, timeOutInMs, _methodHelper);

            worker.DoWork();
        }
    }
}
