/*
 * Dialog fragment that raises Dismissed once per dialog creation and lets subclasses post work to
 * the UI thread only while it is started. Both OnDismiss and the Dismiss override notify
 * subscribers. A flag, reset in OnCreate, keeps the second of these calls from raising the event
 * again. _isActive is true between OnStart and OnStop and is only changed under _lock.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace Zentevik.Platform.Android
{
    public class DialogFragmentEx : DialogFragment
    {
        private readonly object _lock = new object();
        private bool _areDismissSubscribersNotified;
        private bool _isActive;

        public event EventHandler<EventArgs> Dismissed;

        public DialogFragmentEx()
        {
        }

        public DialogFragmentEx(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            NotifyDismissSubsribers();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _areDismissSubscribersNotified = false;
        }

        public override void OnStart()
        {
            lock (_lock)
            {
                _isActive = true;
            }

            base.OnStart();
        }

        public override void OnStop()
        {
            lock (_lock)
            {
                _isActive = false;
            }

            base.OnStop();
        }

        /// <summary>
        /// Dismiss always uses DismissAllowingStateLoss, so it can be called after the state is
        /// saved. It notifies subscribers itself, and the flag keeps a later OnDismiss from raising
        /// the event twice.
        /// </summary>
        public override void Dismiss()
        {
            DismissAllowingStateLoss();
            NotifyDismissSubsribers();
        }

        private void NotifyDismissSubsribers()
        {
            if (!_areDismissSubscribersNotified)
            {
                // Event args are passed as null, so handlers must not rely on them.
                DelegateHelper.Fire(Dismissed, this, null);
                _areDismissSubscribersNotified = true;
            }
        }

        /// <summary>
        /// _isActive is checked when posting and again on the UI thread. An action queued before
        /// OnStop is therefore dropped if the fragment has stopped by the time it runs. The action
        /// runs while _lock is held.
        /// </summary>
        protected void RunOnUiThread(Action action)
        {
            lock (_lock)
            {
                if (_isActive)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        lock (_lock)
                        {
                            if (_isActive)
                            {
                                action();
                            }
                        }
                    });
                }
            }
        }
    }
}
