/*
 * Clearing and enqueueing under one lock leaves at most the newest function waiting in Functions.
 */
using System;


namespace Zentevik.Platform
{
    public class LastWinsFunctionQueue: ThreadPoolFunctionQueue
    {
        public override void Enqueue(Action function)
        {
            lock (Functions)
            {
                Functions.Clear();
                base.Enqueue(function);
            }
        }
    }
}
