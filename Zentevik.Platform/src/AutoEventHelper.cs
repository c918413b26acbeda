/*
 * Static shortcuts for named events that all pass EventResetMode.AutoReset to EventEx. Overloads
 * without a context use SingletonContexts.Default, and Wait overloads without a timeout wait with
 * Timeout.Infinite.
 */
using System;
using System.Threading;


namespace Zentevik.Platform
{
	public static class AutoEventHelper
	{
		private const EventResetMode AutoResetMode = EventResetMode.AutoReset;
		public static EventEx Signal(String name)
		{
			return AutoEventHelper.Signal(name, SingletonContexts.Default);
		}

		public static EventEx Signal(String name, SingletonContexts context)
		{
			return EventEx.Signal(name, EventResetMode.AutoReset, context);
		}

		public static Boolean SignalAndForget(String name)
		{
			return AutoEventHelper.SignalAndForget(name, SingletonContexts.Default);
		}

		public static Boolean SignalAndForget(String name, SingletonContexts context)
		{
			return EventEx.SignalAndForget(name, EventResetMode.AutoReset, context);
		}

		public static Boolean Wait(String name)
		{
			return AutoEventHelper.Wait(name, Timeout.Infinite);
		}

		public static Boolean Wait(String name, TimeSpan timeout)
		{
			// The checked cast throws OverflowException when the span exceeds Int32.MaxValue
			// milliseconds, which is about 24.8 days. Fractions of a millisecond are truncated, so
			// a 1.9 ms span waits 1 ms.
			return AutoEventHelper.Wait (name, checked((Int32)timeout.TotalMilliseconds));
		}

		public static Boolean Wait (String name, Int32 msTimeout)
		{
			return AutoEventHelper.Wait(name, msTimeout, SingletonContexts.Default);
		}

		public static Boolean Wait(String name, Int32 msTimeout, SingletonContexts context)
		{
			return EventEx.Wait(name, EventResetMode.AutoReset, msTimeout, context);
		}
	}
}
