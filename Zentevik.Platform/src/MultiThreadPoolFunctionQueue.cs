using System;

namespace Zentevik.Platform {
	/// <summary>
	/// Spreads actions over a fixed set of ThreadPoolFunctionQueue instances. Each inner queue runs
	/// its actions one at a time, in order, while separate queues can run in parallel.
	/// </summary>
	public class MultiThreadPoolFunctionQueue
	{
		private int _currentIndex = 0;
		private readonly ThreadPoolFunctionQueue[] _functionQueues;

		protected int CurrentQueueIndex {
			get {
				return _currentIndex;
			}
			set {
				_currentIndex = value;
			}
		}

		protected ThreadPoolFunctionQueue[] Queues {
			get {
				return _functionQueues;
			}
		}

		public MultiThreadPoolFunctionQueue(int poolSize) : this(poolSize, new ThreadPoolFunctionQueueFactory()) {
		}

		public MultiThreadPoolFunctionQueue(int poolSize, ThreadPoolFunctionQueueFactory factory) {
			// At least one queue is required, because the index arithmetic below takes a remainder
			// by the array length.
			if (poolSize < 1) {
				throw new ArgumentOutOfRangeException(nameof(poolSize));
			}

			_functionQueues = new ThreadPoolFunctionQueue[poolSize];

			for (var i = 0; i < poolSize; i++) {
				_functionQueues[i] = factory.Create();
			}
		}

		public virtual void Enqueue(Action action) {
			this._functionQueues[_currentIndex].Enqueue(action);
			// Round-robin: with 3 queues the index goes 0, 1, 2, 0. Index reads and writes are not
			// synchronised, so concurrent callers may land on the same queue.
			this._currentIndex = (this._currentIndex + 1) % this._functionQueues.Length;
		}

		public virtual void Enqueue(Action action, object id) {
			// Equal ids always map to the same queue, so actions for one id keep their order. A
			// null id throws.
			var index = id.GetHashCode() % this._functionQueues.Length;
			// The remainder of a negative hash is negative. For example, with 4 queues a hash of
			// -7 gives -3, and adding 4 gives index 1.
			index = index < 0 ? index + _functionQueues.Length : index;

			this._functionQueues[index].Enqueue(action);
		}

		public void Clear() {
			foreach (var q in _functionQueues) {
				q.Clear();
			}
		}

		/// <summary> 
		/// This returns the total backlog for which the queue is behind. This an estimate and is based on the 
		/// actual number of items left to be processed 
		///  
		/// This is only a snapshot of the value and should not be relied on for any functional correctness 
		///  
		/// The returned value can be in the range of [0-infinity] 
		///  
		/// 1. 0 means nothing is pending and all the items have been processed 
		/// 2. A value of >0 means the there are still outstanding items left for processing. 
		/// </summary> 
		public long Backlog {
			get {
				long backlog = 0;

				foreach (var q in _functionQueues) {
					backlog += q.Count;
				}

				return backlog;
			}
		}

		/// <summary> 
		/// This is a number which represents how busy the queue is right now. This is the snapshot of how the queue 
		/// is doing at that particular time stamp and is NOT representative of the overall queue usage 
		///  
		/// This property is not entirely thread-safe in the sense that it tells you at the time of call 
		/// for example if one thread is enqueing items while another thread is reading this property, then 
		/// the property does not accurately represent how busy the queue is 
		///  
		/// The returned value is in the range of [0-max(PoolSize, number of threads calling enqueue)] 
		///  
		/// 1. 0 means the pool is not doing any work 
		/// 2. 'n' where n is a valid integer >0 means the pool is busy and will stabilize at most to PoolSize 
		/// </summary> 
		public long Busy {
			get
			{
				var count = 0L;

				// Counts queues that have items waiting. A queue whose last action is still
				// running but has none waiting is not counted.
				_functionQueues.ForEach(x => {
					count += (x.Count > 0) ? 1 : 0;
				});

				return count;
			}
		}

		/// <summary> 
		/// Returns the (min, max, median) length of queues inside the multi-queue. 
		///  
		/// This is only a snapshot and is not representative of the overall queue state 
		///  
		/// To find out the distribution of work inside the queue. This is an optimistic function where 
		/// the caller can 
		///  
		/// 1. Find out how busy the scheduling is i.e. whether the scheduling is working optimally or not 
		/// 2. Other parameters mainly max and average 
		/// </summary> 
		public (long, long, long) Statistics {
			get {
				var backlogs = new System.Collections.Generic.List<long>(_functionQueues.Length);

				_functionQueues.ForEach(q => {
					backlogs.Add(q.Count);
				});

				var len = backlogs.Count;

				// The counts are sorted so that the first entry is the minimum, the last is the
				// maximum, and the middle gives the median.
				backlogs.Sort();

				// The median averages the two middle entries, using integer division. For example,
				// counts 1, 2, 5, 8 give (2 + 5) / 2 = 3. With an odd count both indexes point at
				// the same entry.
				return (backlogs[0], backlogs[len - 1], (backlogs[len / 2] + backlogs[(len - 1) / 2]) / 2);
			}
		}
	}
}
