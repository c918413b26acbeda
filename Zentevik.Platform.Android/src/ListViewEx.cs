/*
 * List view whose vertical scroll bar shows only while the user touches or scrolls it. A delayed
 * post hides the bar InitialFadeDuration ms after construction. A touch turns the bar back on and
 * rearms a ManualTimer set to the view's ScrollBarFadeDuration, and scroll changes keep rearming
 * it. When the timer fires with no finger down, the bar is hidden again. _lock and _isDisposed
 * keep posted and timer callbacks from acting after Dispose.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using System;

namespace Zentevik.Platform.Android
{
    public class ListViewEx : ListView
    {
        private const int InitialFadeDuration = 2000;
        private ManualTimer _removeScrollBarTimer;
        private readonly object _lock = new object();
        private bool _isScrolling;
        private bool _isDisposed;
        /// <summary>
        /// Stays true until the initial hide runs, so scroll changes during that first interval do
        /// not rearm the timer.
        /// </summary>
        private bool _displayInitialScrollBar = true;
        public ListViewEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ListViewEx(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            _removeScrollBarTimer = new ManualTimer(OnScrollBarStopped, ScrollBarFadeDuration);
            PostDelayed(() =>
            {
                lock (_lock)
                {
                    if (!_isDisposed)
                    {
                        VerticalScrollBarEnabled = false;
                        _displayInitialScrollBar = false;
                    }
                }
            }, InitialFadeDuration); // Hide the vertical scroll bar after a delay since there always is one active for a short amount of time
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
                // Rearming here keeps the bar up during a fling after the finger lifts. It is
                // skipped while the bar is hidden or the initial bar is still showing.
                if (_removeScrollBarTimer != null && VerticalScrollBarEnabled && !_displayInitialScrollBar)
                {
                    _removeScrollBarTimer.Rearm();
                }
            }

            base.OnScrollChanged(l, t, oldl, oldt);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Only the touch that turns the bar on sets _isScrolling; an Up or Cancel event clears
            // it.
            if (!VerticalScrollBarEnabled)
            {
                VerticalScrollBarEnabled = true;
                _isScrolling = true;
                _removeScrollBarTimer.Rearm();
            }

            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                _isScrolling = false;
            }

            return base.OnTouchEvent(e);
        }

        private void OnScrollBarStopped(object sender, GenericEventArgs<object> args)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    // A finger still down postpones hiding by another period. Otherwise the change
                    // goes through Post to the view's message queue instead of being made inside
                    // the timer callback.
                    if (_isScrolling)
                    {
                        _removeScrollBarTimer.Rearm();
                    }
                    else
                    {
                        Post(() => { VerticalScrollBarEnabled = false; });
                    }
                }
            }
        }
    }
}
