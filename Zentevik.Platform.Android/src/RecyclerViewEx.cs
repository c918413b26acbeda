/*
 * Recycler view whose horizontal scroll bar appears only after a horizontal drag and hides again
 * once scrolling stops. A delayed post hides the bar one second after construction. A move farther
 * than the touch slop from the down position turns the bar on and rearms a ManualTimer set to
 * ScrollBarFadeDuration. Every scroll change rearms the timer too. _lock and _isDisposed stop the
 * timer callback from acting after Dispose.
 */
using Zentevik.Platform.Android;
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Zentevik.Platform.Android
{
    public class RecyclerViewEx : RecyclerView
    {
        private const int InitialFadeDuration = 1000;
        /// <summary>
        /// System touch slop in pixels: how far a finger may travel before the movement counts as a
        /// drag.
        /// </summary>
        private readonly int _touchSlop;
        private float _intialXPos;
        private readonly ManualTimer _removeScrollBarTimer;
        private bool _isScrolling;
        private readonly object _lock = new object();
        private bool _isDisposed;

        public RecyclerViewEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _touchSlop = ViewConfiguration.Get(context).ScaledTouchSlop;
            _removeScrollBarTimer = new ManualTimer(OnScrollBarStopped, ScrollBarFadeDuration);
            PostDelayed(() =>
            {
                if (!_isDisposed)
                {
                    HorizontalScrollBarEnabled = false;
                }
            }, InitialFadeDuration); // Hide the horizontal scroll bar after a delay since there always is one active for a short amount of time
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                _removeScrollBarTimer.Dispose();
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
 
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    _removeScrollBarTimer.Rearm();
                }
            }

            base.OnScrollChanged(l, t, oldl, oldt);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                _intialXPos = e.GetX();
            }

            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                _isScrolling = false;
            }

            var recyclerHandled = base.OnTouchEvent(e);

            // Example: with a slop of 24 px, a down at x=100 and a move to x=130 differ by 30, so
            // the bar is enabled. The base class has already handled the original Move before its
            // action is set to Cancel.
            if (e.Action == MotionEventActions.Move && Math.Abs(e.GetX() - _intialXPos) > _touchSlop)
            {
                e.Action = MotionEventActions.Cancel;

                HorizontalScrollBarEnabled = true;
                _isScrolling = true;
                _removeScrollBarTimer.Rearm();
            }

            return recyclerHandled;
        }

        private void OnScrollBarStopped(object sender, GenericEventArgs<object> args)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    // While a finger is still down the bar stays for another period. Otherwise
                    // hiding is posted to the view's message queue.
                    if (_isScrolling)
                    {
                        _removeScrollBarTimer.Rearm();
                    }
                    else
                    {
                        Post(() => { HorizontalScrollBarEnabled = false; });
                    }
                }
            }
        }
    }
}
