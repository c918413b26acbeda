/*
 * Shows a popup with a list of numeric controls, driven by a NumericControlsViewModel that is
 * built from the arguments passed in. The constructor gives the RecyclerView a vertical linear
 * layout manager and an adapter over the same view model. It also binds the loading indicator's
 * visibility and dismisses the window when the view model reports that the view has closed. Every
 * dismissal goes through OnDismiss, which tells the view model and then disposes the window.
 * Dispose then detaches the listener and releases the view model, the subscriptions and the
 * adapter.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;
using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    public class NumericControlsPopupWindow : PopupWindow, IViewFor<NumericControlsViewModel>, PopupWindow.IOnDismissListener
    {
        #region Private Fields

        /// <summary>
        /// Backing field for ViewModel. Its setter also gives the model the host activity's
        /// navigation manager and an alert handler.
        /// </summary>
        private NumericControlsViewModel _viewModel;
        private readonly LinearLayoutManager _layoutManager;
        private readonly NumericControlsListAdapter _controlsAdapter;
        private readonly ProgressBar _loadingIndicator;
        /// <summary>
        /// Holds the subscriptions and the found child views so they are all released together in
        /// Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        #endregion

        #region PopupWindow implementation

        /// <summary>
        /// Clearing the dismiss listener first detaches this window from dismiss callbacks before
        /// the view model, the subscriptions and the adapter are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetOnDismissListener(null);
                ViewModel.Dispose();
                _disposables.Dispose();
                _controlsAdapter.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Constructors

        public NumericControlsPopupWindow(NumericControlsArguments args, View contentView,
            int width, int height)
            : base(contentView, width, height)
        {
            _disposables = new CompositeDisposable();

            // Registers itself so that any dismissal, whether from the hide button or a Dismiss
            // call, reaches OnDismiss. The ViewModel setter, run next, reads ContentView, which
            // the base constructor has already set.
            SetOnDismissListener(this);

            // Create ViewModel
            ViewModel = new NumericControlsViewModel(args);

            // Found views are added to _disposables so their managed wrappers are released with
            // the window.
            var controlsRecyclerView = contentView.FindViewById<RecyclerView>(Resource.Id.numericControlsListView)
                .DisposeWith(_disposables);

            _loadingIndicator = contentView.FindViewById<ProgressBar>(Resource.Id.numeric_controls_loading_indicator)
                .DisposeWith(_disposables);

            // Create the adapter with the view model
            _controlsAdapter = new NumericControlsListAdapter(ViewModel);

            // Create the layout manager
            _layoutManager = new LinearLayoutManager(contentView.Context);

            controlsRecyclerView.SetLayoutManager(_layoutManager);
            controlsRecyclerView.SetAdapter(_controlsAdapter);

            // A ViewClosed signal calls Dismiss, which triggers OnDismiss and therefore disposes
            // this window.
            ViewModel.ViewClosed
                .Subscribe(x =>
                {
                    Dismiss();
                })
                .DisposeWith(_disposables);

            // Maps true to Visible and false to Gone, so a hidden indicator takes no layout space.
            this.OneWayBind(ViewModel, vm => vm.IsLoadingVisible, view => view._loadingIndicator.Visibility, value =>
            {
                return value ? ViewStates.Visible : ViewStates.Gone;
            })
            .DisposeWith(_disposables);
        }

        #endregion

        #region IOnDismissListener implementation

        /// <summary>
        /// Called for every dismissal, including those started by ViewClosed. Because it disposes
        /// the window right after notifying the view model, a dismissed window cannot be shown
        /// again.
        /// </summary>
        public void OnDismiss()
        {
            // The hide button is being pressed, we should send this event to the ViewModel
            ViewModel.DismissControlsPopup();
            Dispose();
        }

        #endregion

        #region IViewFor implementation

        public NumericControlsViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // The host activity must be a BaseCareTouchActivity. Otherwise the `as` cast
                // yields null and the next line throws a NullReferenceException.
                var activity = ContentView.Context.GetHostActivity() as BaseCareTouchActivity;
                _viewModel.NavigationMgr = activity.NavigationMgr;
                _viewModel.AlertHandler = new AlertHandler(activity);
            }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // The cast throws InvalidCastException for any value that is not a
            // NumericControlsViewModel.
            set { ViewModel = (NumericControlsViewModel)value; }
        }

        #endregion
    }
}
