using System;

namespace Zentevik.Platform
{
    /// <summary>
    /// Raises events through MethodHelper.SafeInvoke, so a handler without subscribers is skipped
    /// and UI targets get the call on their own context.
    /// </summary>
    public static class DelegateHelper
    {
        public static void Fire<T>(this EventHandler<T> h, object sender, T eventArgs) where T : EventArgs
        {
            MethodHelper.SafeInvoke(h, sender, eventArgs);
        }

        /// <summary>
        /// Raises a plain notification: no sender and empty arguments.
        /// </summary>
        public static void Fire(EventHandler<EventArgs> h)
        {
            Fire(h, null, EventArgs.Empty);
        }
    }
}
