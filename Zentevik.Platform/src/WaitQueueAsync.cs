/*
 * Keeps a first-in, first-out list of pending waiters, each a task completed by Dequeue or
 * cancelled through its token. The list itself has no lock, so other access must be guarded by the
 * same mutex the cancellation callback takes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zentevik.Platform {
	internal class WaitQueueAsync<T> {
		private readonly List<TaskCompletionSource<T>> _completionSources;

        public WaitQueueAsync() : this(new List<TaskCompletionSource<T>>()) { }

        public WaitQueueAsync(List<TaskCompletionSource<T>> completionSources)
        {
            _completionSources = completionSources;
        }

		public bool IsEmpty => CollectionHelper.IsEmpty(_completionSources);

		public Task<T> Enqueue() {
			// Continuations run asynchronously, so completing a waiter while a lock is held does
			// not run the waiter's code inline.
			var completionSource = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			_completionSources.Add(completionSource);
			return completionSource.Task;
		}

		public Task<T> Enqueue(object mutex, CancellationToken cancellationToken = default(CancellationToken)) {
			if (cancellationToken.IsCancellationRequested) {
				return Task.FromCanceled<T>(cancellationToken);
			}

			var task = this.Enqueue();

			if (!cancellationToken.CanBeCanceled) {
				return task;
			}

			var registration = cancellationToken.Register(() => {
				lock (mutex) {

					for (var i = 0; i < _completionSources.Count; i++) {
						if (_completionSources[i].Task == task) {
							_completionSources[i].TrySetCanceled(cancellationToken);
							_completionSources.RemoveAt(i);
							break;
						}
					}

				}
			});


			_ = task.ContinueWith(x => {
				// Unregisters the callback once the task ends in any way.
				registration.Dispose();
			}, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

			return task;
		}

		public void Dequeue(T result = default(T)) {
			// Completes the oldest waiter with the given or default result; the list must not be
			// empty.
			this._completionSources[0].TrySetResult(result);
			this._completionSources.RemoveAt(0);
		}
    }
}
