/*
 * Shows an Android progress dialog whose title, message, cancel-button visibility and dismissal
 * follow a ReactiveUI view model. The constructor watches IsShowing: true builds a fresh dialog
 * through Start, and false removes it through RemoveDialog. Start puts every binding, event
 * subscription and dialog view into a per-dialog disposable set, which RemoveDialog clears. A
 * shared lock guards the current dialog so that creating and removing it do not interleave.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using Android.Widget;
using Android.Views;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Android
{
    public class ProgressDialogView : IViewFor<ProgressDialogViewModel>, IDisposable
    {
        private FragmentActivity _context;
        private AlertDialog _dialog;
        private TextView _messageTextView;
        private Button _cancelButton;
        /// <summary>
        /// Holds everything tied to the current dialog. It is cleared rather than disposed, so the
        /// next Start can reuse it.
        /// </summary>
        private readonly CompositeDisposable _dialogDisposables = new CompositeDisposable();
        /// <summary>
        /// Holds the constructor's IsShowing subscription, which is disposed only along with the
        /// view.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly object _lock = new object();

        private void RemoveDialog()
        {
            lock (_lock)
            {
                // The null check makes repeated calls harmless, for example when Dismissed fires
                // and IsShowing then turns false.
                if (_dialog != null)
                {
                    _dialog.Dismiss();
                    _dialogDisposables.Clear();
                    _dialog = null;
                }
            }
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            // Only the explicit Dispose path releases anything; when the flag is false, nothing
            // happens.
            if (isCalledByUser)
            {
                RemoveDialog();
                _disposables.Dispose();
                _context = null;
            }
        }

        public ProgressDialogView(FragmentActivity context, ProgressDialogViewModel viewModel)
        {
            _context = context;
            ViewModel = viewModel;

            this.WhenAnyValue(x => x.ViewModel.IsShowing).Subscribe(isShowing =>
            {
                if (isShowing)
                {
                    Start();
                }
                else
                {
                    RemoveDialog();
                }
            }).DisposeWith(_disposables);
        }

        public void Start()
        {
            // Any earlier dialog and its bindings are removed first, so at most one dialog is live
            // at a time.
            RemoveDialog();

            lock (_lock)
            {
                var alertBuilder = new AlertDialog.Builder(_context);
                // Being cancelable lets back or outside touches close the dialog, which raises
                // DismissEvent.
                alertBuilder.SetCancelable(true);
                alertBuilder.SetView(Resource.Layout.dialog_progress);

                _dialog = alertBuilder.Create();
                // A system dismissal and the cancel button both report a Manual dismissal with an
                // empty message.
                Observable.FromEventPattern(h => _dialog.DismissEvent += h,
                h => _dialog.DismissEvent -= h)
                .Subscribe(x => ViewModel.Dismiss(ProgressDialogDismissStatuses.Manual, ""))
                .DisposeWith(_dialogDisposables);

                this.WhenAnyValue(x => x.ViewModel.Title).Subscribe(title => _dialog.SetTitle(title)).DisposeWith(_dialogDisposables);

                _dialog.Show();

                // The views are looked up after Show, because the dialog's layout content is only
                // created when the dialog is shown.
                _messageTextView = _dialog.FindViewById<TextView>(Resource.Id.messageTextView);
                _cancelButton = _dialog.FindViewById<Button>(Resource.Id.cancelButton);

                Observable.FromEventPattern(h => _cancelButton.Click += h,
                h => _cancelButton.Click -= h)
                .Subscribe(x => ViewModel.Dismiss(ProgressDialogDismissStatuses.Manual, ""))
                .DisposeWith(_dialogDisposables);

                ViewModel.Dismissed
                    .Subscribe(x => RemoveDialog())
                    .DisposeWith(_dialogDisposables);

                this.OneWayBind(ViewModel, vm => vm.ProgressMessage, view => view._messageTextView.Text)
                    .DisposeWith(_dialogDisposables);

                this.OneWayBind(ViewModel, vm => vm.IsCancelButtonVisible,
                    view => view._cancelButton.Visibility,
                    value => value ? ViewStates.Visible : ViewStates.Gone)
                    .DisposeWith(_dialogDisposables);
                
                // Adding the dialog and its views means that RemoveDialog's Clear disposes them
                // along with the subscriptions.
                _dialogDisposables.Add(_dialog);
                _dialogDisposables.Add(_messageTextView);
                _dialogDisposables.Add(_cancelButton); 
            }
        }

        #region SyncControl

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Interface Implementation

        object IViewFor.ViewModel { get { return ViewModel; } set { ViewModel = (ProgressDialogViewModel)value; } }

        public ProgressDialogViewModel ViewModel { get; set; }

        #endregion
    }
}
