/*
 * Pairs a mutable delay in milliseconds with the Action to run. DelayedCallbackMgr orders its
 * pending entries by Delay and invokes Callback once its stopwatch reaches that delay.
 */
using System;


namespace Zentevik.Platform
{
	public class DelayedCallback
	{
        private UInt32 _delay;
        private Action _callback;

        public DelayedCallback (UInt32 delay, Action callback)
		{
            _delay = delay;
            _callback = callback;
        }

        public UInt32 Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        public Action Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }
	}
}
