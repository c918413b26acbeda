/*
 * Holds the widgets of one event-list row, plus a click handler. Because it derives from
 * Java.Lang.Object, it can be passed to Java APIs that take objects. Its properties only get and
 * set backing fields; nothing here inflates or binds views. Dispose releases each held widget once
 * and drops the handler.
 */
using System;
using Android.Widget;
using DateTime = System.DateTime;
using Object = Java.Lang.Object;

namespace Zentevik.CareTouch.Android
{
    /**
     * A Helper class to hold View items for one row of the event List.
     */
    public class EventViewHolder : Object
    {
        private EventHandler _clickHandler;
        private CheckBox _checkBox;
        private TextView _contentView;
        private TextView _headerView;
        private TextView _timeView;
        private ImageView _severityImage;

        //Implementation of IDispose from Android.Runtime.IJavaObject interface
        private bool _isDisposed;

        /// <summary>
        /// The _isDisposed flag means the widgets are released only on the first call, while
        /// base.Dispose runs on every call. Widgets are disposed whatever the disposing argument
        /// is, so all five must have been assigned before disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _checkBox.Dispose();
                _contentView.Dispose();
                _headerView.Dispose();
                _timeView.Dispose();
                _severityImage.Dispose();

                // Clearing the delegate releases this holder's reference to the handler's target
                // object.
                _clickHandler = null;

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Stored here for the row's owner to attach and read; this class itself never invokes it.
        /// </summary>
        public EventHandler ClickHandler
        {
            get
            {
                return _clickHandler;
            }
            set
            {
                _clickHandler = value;
            }
        }

        public CheckBox CheckBox
        {
            get
            {
                return _checkBox;
            }
            set
            {
                _checkBox = value;
            }
        }

        public TextView ContentView
        {
            get
            {
                return _contentView;
            }
            set
            {
                _contentView = value;
            }
        }

        public TextView HeaderView
        {
            get
            {
                return _headerView;
            }
            set
            {
                _headerView = value;
            }
        }

        public TextView TimeView
        {
            get
            {
                return _timeView;
            }
            set
            {
                _timeView = value;
            }
        }

        public ImageView SeverityImage
        {
            get
            {
                return _severityImage;
            }
            set
            {
                _severityImage = value;
            }
        }
    }
}
