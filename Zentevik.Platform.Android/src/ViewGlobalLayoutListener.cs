/*
 * One-shot listener that runs an action the first time its view has a non-zero measured width. It
 * implements the global-layout, layout-change and pre-draw callbacks, so the caller can attach it
 * through any of them. Whichever callback first sees a measured view detaches that listener,
 * clears _view and runs the action, so the others do nothing afterwards. RemoveView, also called
 * from Dispose, detaches all three and cancels the pending action.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Zentevik.Platform.Android
{
    public class ViewGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener, View.IOnLayoutChangeListener, ViewTreeObserver.IOnPreDrawListener
    {
        private View _view;
        private readonly Action _action;
        private readonly object _lock = new object();

        /// <summary>
        /// Used by the runtime when wrapping an existing Java object. _view stays null, so no
        /// callback runs the action.
        /// </summary>
        public ViewGlobalLayoutListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public ViewGlobalLayoutListener(View view, Action action)
        {
            _view = view;
            _action = action;
        }

        public void RemoveView()
        {
            lock (_lock)
            {
                if (_view != null)
                {
                    // An ObjectDisposedException from an already disposed view is ignored, and
                    // _view is cleared either way.
                    try
                    {
                        _view.RemoveOnLayoutChangeListener(this);
                        _view.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                        _view.ViewTreeObserver.RemoveOnPreDrawListener(this);
                    }
                    catch (ObjectDisposedException) { }

                    _view = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            RemoveView();
            base.Dispose(disposing);
        }

        public void OnGlobalLayout()
        {
            lock (_lock)
            {
                if (_view != null && _view.MeasuredWidth != 0)
                {
                    _view.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);

                    _view = null;
                    // The action runs while _lock is held and after _view has been cleared.
                    _action();
                }
            }
        }

        public void OnLayoutChange(
            View v,
            int left,
            int top,
            int right,
            int bottom,
            int oldLeft,
            int oldTop,
            int oldRight,
            int oldBottom)
        {
            lock (_lock)
            {
                if (_view != null && _view.MeasuredWidth != 0)
                {
                    _view.RemoveOnLayoutChangeListener(this);

                    _view = null;
                    _action();
                }
            }
        }

        public bool OnPreDraw()
        {
            lock (_lock)
            {
                if (_view != null && _view.MeasuredWidth != 0)
                {
                    _view.ViewTreeObserver.RemoveOnPreDrawListener(this);

                    _view = null;
                    _action();
                }
            }
            // Returning true lets the current draw pass proceed.
            return true;
        }
    }
}
