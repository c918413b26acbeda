using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zentevik.Platform {
	/// <summary>
	/// Represents an asynchronous class that has an initial value which is lazily obtained in a threadsafe manner.
	/// It also allows for its value to be cached and also reset. In the event that the value is reset through <see cref="ResetAsync()"/>,
	/// the next get is re-computed using the supplied function delegate provided at initialization time of this class.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="We want this to reset on all scenarios.")]
	public class ResettableLazyAsync<T> {
		/// <summary>
		/// Calls to ValueAsync and ResetAsync are serialised by this async lock, so at most one
		/// factory call runs at a time.
		/// </summary>
		private readonly LockAsync _lock = new LockAsync();
		private readonly Func<CancellationToken, Task<T>> _valueFactory;
		private bool _isMemoized;
		private T _value;

		/// <param name="valueFactory">The factory function that will generate the value</param>
		public ResettableLazyAsync(Func<CancellationToken, Task<T>> valueFactory) {
			this._valueFactory = valueFactory;
		}

		/// <summary>
		/// Obtains the latest value for this object first by computing it (which includes a deferred computation through
		/// the factory function supplied -- see class level documentation; if the value needs to be computed)
		/// or simply return it as is if the value is already availeble.
		/// </summary>
		/// <param name="cancellationToken">Cancellation key. If cancelled, this call will throw an <see cref="OperationCanceledException" /></param>
		public async Task<T> ValueAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			using (await _lock.RequestAsync(cancellationToken)) {

				if (!_isMemoized) {
					// The factory runs while the lock is held. Concurrent callers therefore wait
					// for this single computation instead of starting their own.
					var value = await _valueFactory(cancellationToken).ConfigureAwait(false);
					// If the factory throws, nothing is stored, so the next call runs the factory
					// again.
					_value = value;
					_isMemoized = true;
					// The value has already been cached at this point. Cancellation ends only this
					// call, and later calls get the stored value.
					cancellationToken.ThrowIfCancellationRequested();

				}

				return _value;
			}
		}

		/// <summary>
		/// Resets the computation of the value and cause a re-computation to occur in the next call to <see cref="ValueAsync(CancellationToken)"/>
		/// </summary>
		/// <param name="cancellationToken">Cancellation key</param>
		public async Task ResetAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			using (await _lock.RequestAsync(cancellationToken)) {
				// Only the flag is cleared. The old value stays in the field until the next
				// ValueAsync overwrites it.
				this._isMemoized = false;
			}
		}
	}


}
