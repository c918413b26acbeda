/*
 * Instance counterpart for named events using EventResetMode.ManualReset, with virtual members
 * that a subclass can override. Overloads fill in SingletonContexts.Default and Timeout.Infinite,
 * and a null or empty name returns before EventEx is reached.
 */
using System;
using System.Threading;

using Zentevik.iX.DependencyInjection;


namespace Zentevik.Platform
{
	public class ManualEventHelper: IComponentResolvable
	{
		private const EventResetMode ManualResetMode = EventResetMode.ManualReset;
		public virtual EventEx Signal(String name)
		{
			return Signal(name, SingletonContexts.Default);
		}

		public virtual EventEx Signal(String name, SingletonContexts context)
		{
			// A null or empty name yields null instead of an event, so callers must check the
			// result.
			if (String.IsNullOrEmpty(name))
				return null;

			return EventEx.Signal(name, EventResetMode.ManualReset, context);
		}

		public virtual Boolean SignalAndForget(String name)
		{
			return SignalAndForget(name, SingletonContexts.Default);
		}

		public virtual Boolean SignalAndForget(String name, SingletonContexts context)
		{
			if (String.IsNullOrEmpty(name))
				return false;

			return EventEx.SignalAndForget(name, EventResetMode.ManualReset, context);
		}

		public virtual Boolean IsSignaled(String name)
		{
			return IsSignaled(name, SingletonContexts.Default);
		}

		public virtual Boolean IsSignaled(String name, SingletonContexts context)
		{
			// A zero timeout turns Wait into a non-blocking check of the event's current state.
			return Wait(name, 0, context);
		}

		public virtual Boolean Wait(String name)
		{
			return Wait(name, Timeout.Infinite);
		}

		public virtual Boolean Wait(String name, TimeSpan timeout)
		{
			// Same checked conversion as the other TimeSpan overload: a span over Int32.MaxValue
			// milliseconds throws OverflowException.
			return Wait(name, checked((Int32)timeout.TotalMilliseconds));
		}

		public virtual Boolean Wait(String name, Int32 msTimeout)
		{
			return Wait(name, msTimeout, SingletonContexts.Default);
		}

		public virtual Boolean Wait(String name, Int32 msTimeout, SingletonContexts context)
		{
			if (String.IsNullOrEmpty(name))
				return false;

			return EventEx.Wait(name, EventResetMode.ManualReset, msTimeout, context);
		}
	}
}
