/*
 * Dialog fragment in which the user enters a title and saves a wavestrip. OnCreateView
 * deserializes a SaveWavestripArguments from JSON stored in the fragment's Arguments and builds a
 * SaveWavestripViewModel from it. It then binds the save and cancel commands, the title text, the
 * loading indicator, the save button's enabled state and the error text, and dismisses the dialog
 * when the view model raises DismissPopup. Every binding, subscription and child view is added to
 * ViewModel.Disposables, so disposing the view model in OnDestroyView releases them all. OnStart
 * and OnStop pass visibility changes on to the view model.
 */
using System;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using ReactiveUI.AndroidX;

namespace Zentevik.CareTouch.Android
{
    public class SaveWavestripPopupFragment : ReactiveDialogFragment<SaveWavestripViewModel>
    {
        #region Private Fields

        private TextView _popupTitleView;
        private TextInputEditText _titleInputView;
        private Button _saveButton;
        private Button _cancelButton;
        private ProgressBar _loadingIndicator;
        private TextView _errorTextView;

        #endregion

        #region Public Constants

        public const string Name = "SaveWavestripPopupFragment";

        #endregion

        #region IViewFor implementation

        /// <summary>
        /// Creates the fragment's view.
        /// </summary>
        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Tapping outside the dialog cancels it. AdjustResize shrinks the dialog window when
            // the soft keyboard opens, so the title field and buttons stay reachable.
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);

            // Arguments must contain the JSON under IntentKeys.JsonSerializedArguments. If the
            // bundle is missing, this line throws.
            string jsonArguments = Arguments.GetString(IntentKeys.JsonSerializedArguments);
            var saveWavestripArguments = JsonConvert.DeserializeObject<SaveWavestripArguments>(jsonArguments);

            // Inflated without a parent, because the dialog hosts the returned view itself.
            var contentView = inflater.Inflate(Resource.Layout.SaveWavestripPopupContent, null);

            // Create and bind the view model
            ViewModel = new SaveWavestripViewModel(saveWavestripArguments);
            // Both casts need the host activity to be a BaseCareTouchActivity that is also an
            // AppCompatActivity. Any other host throws InvalidCastException.
            ViewModel.AlertHandler = new AlertHandler((AppCompatActivity)Activity);
            ViewModel.NavigationMgr = ((BaseCareTouchActivity)Activity).NavigationMgr;

            // Find and initialize the child views for binding
            _popupTitleView = contentView.FindViewById<TextView>(Resource.Id.saveWavestripPopupTitle);
            _titleInputView = contentView.FindViewById<TextInputEditText>(Resource.Id.wavestripTitleInput);
            TextInputLayout wavestripInputLayout = contentView.FindViewById<TextInputLayout>(Resource.Id.wavestripTitleInputLayout);
            _saveButton = contentView.FindViewById<Button>(Resource.Id.saveWavestripButton);
            _cancelButton = contentView.FindViewById<Button>(Resource.Id.cancelSaveWavestripButton);
            _loadingIndicator = contentView.FindViewById<ProgressBar>(Resource.Id.measurementDataLoadingIndicator);
            _errorTextView = contentView.FindViewById<TextView>(Resource.Id.saveWavestripErrorTextView);

            // Focusing the title field selects all of its text, so typing replaces the current
            // title instead of appending to it.
            _titleInputView.SetSelectAllOnFocus(true);

            // Bindings go into ViewModel.Disposables rather than a set owned by the fragment.
            // Disposing the view model in OnDestroyView therefore tears them down as well.
            this.BindCommand(ViewModel, vm => vm.SaveWavestripCommand, x => x._saveButton)
                .DisposeWith(ViewModel.Disposables);

            this.BindCommand(ViewModel, vm => vm.CancelCommand, x => x._cancelButton)
                .DisposeWith(ViewModel.Disposables);

            // Two-way binding: typing updates WavestripTitle, and changes to WavestripTitle update
            // the field.
            this.Bind(ViewModel, vm => vm.WavestripTitle, view => view._titleInputView.Text)
                .DisposeWith(ViewModel.Disposables);

            // Uses Invisible rather than Gone, so the indicator keeps its space and the layout
            // does not shift when loading starts or stops.
            this.OneWayBind(ViewModel, vm => vm.IsLoadingVisible, view => view._loadingIndicator.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Invisible)
                .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.IsSaveButtonEnabled, view => view._saveButton.Enabled)
                .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.ErrorMessage, view => view._errorTextView.Text)
                .DisposeWith(ViewModel.Disposables);

            // Lets the view model close the dialog, for example after a save or cancel.
            ViewModel.DismissPopup
                .Subscribe(x => Dismiss())
                .DisposeWith(ViewModel.Disposables);

            // These texts are set once, not bound, so later changes to the view model's properties
            // are not shown.
            _popupTitleView.Text = ViewModel.PopupHeaderText;
            _saveButton.Text = ViewModel.SaveText;
            _cancelButton.Text = ViewModel.CancelText;
            wavestripInputLayout.Hint = ViewModel.WavestripTitlePlaceholder;

            // The managed wrappers of the child views are released together with the view model.
            ViewModel.Disposables.Add(_popupTitleView);
            ViewModel.Disposables.Add(_titleInputView);
            ViewModel.Disposables.Add(_saveButton);
            ViewModel.Disposables.Add(_cancelButton);
            ViewModel.Disposables.Add(_loadingIndicator);
            ViewModel.Disposables.Add(_errorTextView);

            return contentView;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Called after base.OnStart, so the view model hears of visibility only once the
            // dialog has started.
            ViewModel.OnViewVisibleBase();
        }

        public override void OnStop()
        {
            base.OnStop();
            ViewModel.OnViewHiddenBase();
        }

        public override void OnDestroyView()
        {
            // A new view model is created in each OnCreateView call, so disposing it here pairs
            // each creation with one teardown, and with it its bindings.
            ViewModel.Dispose();
            base.OnDestroyView();
        }

        #endregion
    }
}
