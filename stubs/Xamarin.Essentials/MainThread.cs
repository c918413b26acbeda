// Stand-in for Xamarin.Essentials.MainThread (the served package's netstandard build throws off a
// device). The main thread is the thread the program started on. Off a device there is no UI looper to
// post to, so BeginInvokeOnMainThread runs the action at once on the calling thread.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        // .NET runs a program's entry point on the first managed thread.
        private const int StartThreadId = 1;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == StartThreadId;

        public static void BeginInvokeOnMainThread(Action action) => action();
    }
}
