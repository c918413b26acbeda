/*
 * Holds the layouts and text views of one message-list row as a Java object: the outer row, the
 * content and status containers, the message and status texts, the time, and an attachment
 * container. Its properties only read and write backing fields, so the code that fills a row must
 * assign each one. Dispose releases all seven widgets once.
 */
using Android.Widget;
using Object = Java.Lang.Object;
using System;

namespace Zentevik.CareTouch.Android
{
    public class MessageViewHolder : Object
    {
        private LinearLayout _mainView;
        private LinearLayout _messageContentView;
        private LinearLayout _messageStatusLayoutView;
        private TextView _messageView;
        private LinearLayout _attachmentView;
        private TextView _statusTextView;
        private TextView _timeView;

        //Implementation of IDispose from Android.Runtime.IJavaObject interface
        private bool _isDisposed;

        /// <summary>
        /// The _isDisposed flag means the widgets are released only on the first call, while
        /// base.Dispose runs every time. Widgets are disposed even when disposing is false, so
        /// every property must be non-null by then.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _mainView.Dispose();
                _messageContentView.Dispose();
                _messageStatusLayoutView.Dispose();
                _messageView.Dispose();
                _attachmentView.Dispose();
                _statusTextView.Dispose();
                _timeView.Dispose();

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }

        public LinearLayout MainView
        {
            get
            {
                return _mainView;
            }
            set
            {
                _mainView = value;
            }
        }

        public LinearLayout MessageContentView
        {
            get
            {
                return _messageContentView;
            }
            set
            {
                _messageContentView = value;
            }
        }

        public LinearLayout MessageStatusLayoutView
        {
            get
            {
                return _messageStatusLayoutView;
            }
            set
            {
                _messageStatusLayoutView = value;
            }
        }

        public TextView MessageView
        {
            get
            {
                return _messageView;
            }
            set
            {
                _messageView = value;
            }
        }

        /// <summary>
        /// A LinearLayout rather than a single view, so the row can carry any number of attachment
        /// child views.
        /// </summary>
        public LinearLayout AttachmentView
        {
            get
            {
                return _attachmentView;
            }
            set
            {
                _attachmentView = value;
            }
        }

        public TextView StatusTextView
        {
            get
            {
                return _statusTextView;
            }
            set
            {
                _statusTextView = value;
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
    }
}
