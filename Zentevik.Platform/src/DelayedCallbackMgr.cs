using System;
using System.Diagnostics;


namespace Zentevik.Platform
{
    public static class DelayedCallbackMgr
    {
        private static readonly object _lockObject = new object();
        private static readonly ManualTimer _timer = new ManualTimer(OnTick, 0);
        // Callbacks are ordered by their Delay property. 
        // The timer event is set only on the callback with the lowest Delay, while the others wait in line.
        private static readonly DelayedCallbackHeap _callbacks = new DelayedCallbackHeap(CompareCallbacks);
        // Provides units to measure callback delays.
        private static readonly Stopwatch _stopwatch = new Stopwatch();
        private const Int32 MsecErrorMargin = 3;

        private static void ProcessCallbacks()
        {
            DelayedCallbackList callbacksToProcess = new DelayedCallbackList();

            lock (_lockObject)
            {
                while (_callbacks.Count > 0)
                {
                    // Due time minus elapsed time; for example Delay 500 at 480 ms elapsed leaves
                    // 20 ms, so the timer is rearmed for 20.
                    Int64 remainingTime = checked(_callbacks.Top.Delay - _stopwatch.ElapsedMilliseconds);
                    // Anything due within 3 ms is run now, so a near-due callback does not force a
                    // very short rearm.
                    if (remainingTime < MsecErrorMargin)
                    {
                        callbacksToProcess.Add(_callbacks.Top);
                        _callbacks.RemoveTop();
                    }
                    else
                    {
                        _timer.Rearm(checked((Int32)remainingTime));
                        break;
                    }
                }

                // Resetting only when nothing is pending keeps existing Delay values valid, since
                // they are all offsets from the same stopwatch start.
                if (_callbacks.Count == 0)
                    _stopwatch.Reset();
            }

            // Process aside to free the lock while subscribers are handling the event
            foreach (DelayedCallback callback in callbacksToProcess)
                callback.Callback.Invoke();
        }

        /// <summary>
        /// Orders the heap by absolute due time so Top is always the next callback to fire.
        /// </summary>
        private static Int32 CompareCallbacks(DelayedCallback callback1, DelayedCallback callback2)
        {
            return callback1.Delay.CompareTo(callback2.Delay);
        }

        public static void Callback(UInt32 delayInMsecs, EventHandler<EventArgs> handler)
        {
            DelayedCallbackMgr.Callback<EventArgs>(delayInMsecs, handler, null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Registers a handler to fire once after delayInMsecs; the handler runs on the thread that
        /// processes callbacks, outside the lock.
        /// </summary>
        public static void Callback<T>(UInt32 delayInMsecs, EventHandler<T> h, Object sender, T eventArgs) where T : EventArgs
        {
            lock (_lockObject)
            {
                // A running stopwatch means other callbacks share its origin, so the new delay is
                // shifted onto that timeline; for example 100 ms requested at 250 ms elapsed is
                // stored as 350.
                if (_stopwatch.IsRunning)
                    // We have callbacks already waiting or processing, we must measure the delay from the previous start time
                    delayInMsecs = checked(delayInMsecs + (UInt32) _stopwatch.ElapsedMilliseconds);
                else
                    _stopwatch.Start();

                DelayedCallback callback = new DelayedCallback(delayInMsecs, () => DelegateHelper.Fire(h, sender, eventArgs));
                _callbacks.Add (callback);
            }
            // Processing is kicked off asynchronously so a new callback earlier than the armed
            // timer gets the timer rearmed, and already-due ones run without waiting for the tick.
            MethodHelper.AsyncInvoke(ProcessCallbacks);
        }

        private static void OnTick(Object sender, GenericEventArgs<Object> args)
        {
            ProcessCallbacks();
        }
    }
}
