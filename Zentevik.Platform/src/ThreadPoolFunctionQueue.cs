using System;

namespace Zentevik.Platform {
	/// <summary>
	/// Runs queued actions in FIFO order, one at a time, on a single pool work item. Only one drain
	/// loop exists per queue at any time.
	/// </summary>
	public class ThreadPoolFunctionQueue : FunctionQueue
	{
		private bool _isProcessing;

		private void ProcessFunctions() {
			while (true) {
				Action function;

				lock (Functions) {
					if (Functions.Count == 0) {
						// The flag is cleared under the same lock that Enqueue takes. An action
						// added after this point therefore starts a new drain loop and is not
						// lost.
						_isProcessing = false;
						break;
					}

					function = Functions.Dequeue();
				}

				// The action runs outside the lock, so it can enqueue more work without blocking. A
				// throwing action is logged by DoTask and the loop goes on.
				MyThread.DoTask(function.Invoke);
			}
		}

		public override void Enqueue(Action function)
        {
			lock (Functions) {
			    Functions.Enqueue(function);

				if (!_isProcessing) {
					_isProcessing = true;
					// The drain loop starts only when none is running. Later actions join the
					// running loop.
					MethodHelper.AsyncInvoke(ProcessFunctions);
				}
			}
		}
	}
}
