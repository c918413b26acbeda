/*
 * Sends each new action to the inherited queue with the smallest Count at the moment of
 * enqueueing.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Zentevik.Platform
{
	public class BalancedMultiThreadPoolFunctionQueue : MultiThreadPoolFunctionQueue
	{
		private int NextLeastBusyQueue()
		{
			List<Int64> backlogs = new List<Int64>(Queues.Length);
			Queues.ForEach(q => backlogs.Add(q.Count));
			// IndexOf returns the first minimum, so ties go to the lowest index: backlogs 3, 1, 1
			// pick queue 1.
			return backlogs.IndexOf(backlogs.Min());
		}

		public BalancedMultiThreadPoolFunctionQueue(Int32 poolSize) : base(poolSize)
		{
		}

		public override void Enqueue(Action action)
		{
			CurrentQueueIndex = NextLeastBusyQueue();
			Queues[CurrentQueueIndex].Enqueue(action);
		}
	}
}
