using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.Views;
using System;
using AndroidX.Fragment.App;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// Extended Android progress dialog.
    /// </summary>
    public class ProgressDialogEx : IDisposable
    {
        /// <summary>
        /// Default duration, 10s.
        /// </summary>
        private const int DefaultDuration = 10000;

        /// <summary>
        /// Current context.
        /// </summary>
        private FragmentActivity _context;

        /// <summary>
        /// Title string.
        /// </summary>
        private string _titleString = string.Empty;

        /// <summary>
        /// Details string
        /// </summary>
        private string _detailsString = string.Empty;

        /// <summary>
        /// Cancel button string.
        /// </summary>
        private string _cancelButtonString = string.Empty;

        /// <summary>
        /// Message textview.
        /// </summary>
        private TextView _messageTextView = null;

        /// <summary>
        /// Cancel button.
        /// </summary>
        private Button _cancelButton = null;

        /// <summary>
        /// Dialog.
        /// </summary>
        private AlertDialog _dialog = null;

        /// <summary>
        /// Dialog shown flag.
        /// </summary>
        private bool _isDisplayed;

        /// <summary>
        /// Dismiss status.
        /// </summary>
        private volatile DialogDismissStatuses _dismissStatus = DialogDismissStatuses.Unknown;

        /// <summary>
        /// Dismiss text.
        /// </summary>
        private volatile string _dismissText = string.Empty;

        /// <summary>
        /// Syncronization object.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Manual timer, with input of ms.
        /// </summary>
        private readonly ManualTimer _timer;

        /// <summary>
        /// Occurs when dialog has been dismissed.
        /// </summary>
        public event EventHandler<DismissedStatusEventArgs> Dismissed;

        /// <summary>
        /// Indicates weather dialog is shown or not.
        /// </summary>
        public bool IsShowing
        {
            get { return _isDisplayed; }
        }

        /// <summary>
        /// Constructor of ProgressDialogEx
        /// </summary>
        /// <param name="context">Current activity.</param>
        /// <param name="duration">Timeout duration in milliseconds.</param>
        public ProgressDialogEx(FragmentActivity context, int duration = DefaultDuration)
        {
            _context = context;
            _timer = new ManualTimer(OnTimeoutDialog, duration);
        }

        /// <summary>
        /// Start the dialog.
        /// </summary>
        public void Start()
        {
            // Detaches the previous dialog's handlers first, so a second Start replaces the old
            // dialog and the old dialog's later dismissal cannot raise Dismissed.
            RemoveDialog();
            lock (_lock)
            {
                var builder = new AlertDialog.Builder(_context);
                builder.SetCancelable(true);
                if (!string.IsNullOrEmpty(_titleString))
                {
                    builder.SetTitle(_titleString);
                }
                builder.SetView(Resource.Layout.LayoutProgressDialogEx);

                _dialog = builder.Create();
                _dialog.DismissEvent += OnDismissed;
                // Views from the layout passed to SetView are only available after Show, so the
                // FindViewById calls come after it.
                _dialog.Show();
                _isDisplayed = true;

                // The message view, the cancel button and the dialog are set and cleared together;
                // RemoveDialog relies on this when it disposes all three.
                _messageTextView = _dialog.FindViewById<TextView>(Resource.Id.ProgressDialogExMessage);
                _cancelButton = _dialog.FindViewById<Button>(Resource.Id.ProgressDialogExButtonCancel);
                _cancelButton.Click += OnCancelDialog;

                // Applies text given through the setters before Start, because they store their
                // value even when no dialog exists yet.
                if (!string.IsNullOrEmpty(_detailsString))
                {
                    _messageTextView.Text = _detailsString;
                }
                if (!string.IsNullOrEmpty(_cancelButtonString))
                {
                    _cancelButton.Text = _cancelButtonString;
                    // The cancel button is made visible only once a label has been given.
                    _cancelButton.Visibility = ViewStates.Visible;
                }
            }
            // The timeout counts from when the dialog is shown and is rearmed on every Start.
            _timer.Rearm();
        }

        /// <summary>
        /// Set cancel button.
        /// </summary>
        /// <param name="buttonName">Name of cancel button.</param>
        public void SetCancelButton(string buttonName)
        {
            lock (_lock)
            {
                if (_cancelButton != null)
                {
                    _cancelButton.Text = buttonName;
                    _cancelButton.Visibility = ViewStates.Visible;
                }
            }

            // Kept so that a dialog created by a later Start gets the same label.
            _cancelButtonString = buttonName;
        }

        /// <summary>
        /// Rearm dialog timeout.
        /// </summary>
        /// <param name="rearmDuration">Rearm duration in milliseconds.</param>
        public void RearmTimeout(int rearmDuration = 0)
        {
            if (rearmDuration == 0)
            {
                _timer.Rearm();
            }
            else
            {
                _timer.Rearm(rearmDuration);
            }
        }

        /// <summary>
        /// Set title
        /// </summary>
        /// <param name="title">Title text.</param>
        public void SetTitle(string title)
        {
            lock (_lock)
            {
                if (_dialog != null)
                {
                    _dialog.SetTitle(title);
                }
            }

            _titleString = title;
        }

        /// <summary>
        /// Set message.
        /// </summary>
        /// <param name="message">Message.</param>
        public void SetMessage(string message)
        {
            lock (_lock)
            {
                if (_messageTextView != null)
                {
                    _messageTextView.Text = message;
                }
            }

            _detailsString = message;
        }

        /// <summary>
        /// Dimiss dialog.
        /// </summary>
        /// <param name="dimissStatus">Dimiss status.</param>
        /// <param name="dismissText">Dismiss text.</param>
        public void Dismiss(DialogDismissStatuses dimissStatus = DialogDismissStatuses.Normal, string dismissText = "")
        {
            // Status and text are recorded before the dialog is dismissed, so Dismissed reports
            // them whether it is raised here or from OnDismissed.
            this._dismissStatus = dimissStatus;
            this._dismissText = dismissText;

            _timer.Stop();

            bool signalDismissedEvent = false;
            lock (_lock)
            {
                if (_dialog != null)
                {
                    _dialog.Dismiss();
                    // Dismissed is raised only by the path that sees _isDisplayed still true, so
                    // Dismiss and the dialog's own DismissEvent raise it once between them.
                    signalDismissedEvent = _isDisplayed;
                    _isDisplayed = false;
                }
            }
            // Raised outside the lock, so handlers do not run while holding it.
            if (signalDismissedEvent)
            {
                Dismissed.Fire(this, new DismissedStatusEventArgs(_dismissStatus, _dismissText));
            }
        }

        /// <summary>
        /// Handle event of dialog timeout.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event args.</param>
        private void OnTimeoutDialog(object sender, EventArgs args)
        {
            // The timer callback may arrive on another thread, and the dialog has to be dismissed
            // on the UI thread.
            _context.RunOnUiThread(() =>
            {
                Dismiss(DialogDismissStatuses.Timeout);
            });
        }

        /// <summary>
        /// Handle event of dialog cancel.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event args.</param>
        private void OnCancelDialog(object sender, EventArgs args)
        {
            Dismiss(DialogDismissStatuses.Cancel);
        }

        /// <summary>
        /// Handle event of dismiss.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event args.</param>
        private void OnDismissed(object sender, EventArgs args)
        {
            // Also reached when the user closes the dialog with back or an outside touch, since it
            // is cancelable; the event then reports the last recorded status.
            RemoveDialog();

            bool signalDismissedEvent;
            lock (_lock)
            {
                signalDismissedEvent = _isDisplayed;
                _isDisplayed = false;
            }

            if (signalDismissedEvent)
            {
                Dismissed.Fire(this, new DismissedStatusEventArgs(_dismissStatus, _dismissText));
            }
        }

        /// <summary>
        /// Release managed resources.
        /// </summary>
        /// <param name="isCalledByUser">True if called by user.</param>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                // Unhooks and releases the dialog views before the timer is released.
                RemoveDialog();
                _timer.Dispose();
                _context = null;
            }
        }

        /// <summary>
        /// Remove dialog.
        /// </summary>
        private void RemoveDialog()
        {
            lock (_lock)
            {
                if (_dialog != null)
                {
                    _messageTextView.Dispose();
                    _messageTextView = null;

                    _cancelButton.Click -= OnCancelDialog;
                    _cancelButton.Dispose();
                    _cancelButton = null;

                    _dialog.DismissEvent -= OnDismissed;
                    if (_dialog.IsShowing)
                    {
                        _dialog.Dismiss();
                    }
                    _dialog.Dispose();
                    _dialog = null;
                }
            }
        }

        /// <summary>
        /// REalease unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
} 
