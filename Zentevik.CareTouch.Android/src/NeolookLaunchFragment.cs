/*
 * Shows a launch screen for one patient, with a launch button, a warning, an error line and a
 * loading indicator. A view model is built from JSON arguments passed to the fragment. Bindings
 * drive the indicator's visibility, the button's enabled state, the launch command and the error
 * text. OnDestroyView disposes the view model and the widgets, so each view creation starts with a
 * fresh view model.
 */
using System;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform.Android;
using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    public class NeolookLaunchFragment : CareTouchFragmentReactive<NeolookViewModel>
    {
        Button _launchButton;
        TextView _warningMessageTextView;
        TextView _errorMessageTextView;
        ProgressBar _loadingIndicator;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Sets the host activity's action bar title every time the view is created.
            BaseActivity.SupportActionBar.Title = AppResx.MobileCaregiverFragmentTitle;

            View view = inflater.Inflate(Resource.Layout.fragment_neolook_launch, null);
            // The fragment must be created with a string under the literal key
            // "IntentKeys.JsonSerializedArguments" that deserializes to
            // SinglePatientViewArguments.
            var singlePatientViewArgs = JsonConvert.DeserializeObject<SinglePatientViewArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));

            _launchButton = view.FindViewById<Button>(Resource.Id.neolook_launch_button);
            _warningMessageTextView = view.FindViewById<TextView>(Resource.Id.neolook_launch_warning_message);
            _errorMessageTextView = view.FindViewById<TextView>(Resource.Id.neolook_error_message);
            _loadingIndicator = view.FindViewById<ProgressBar>(Resource.Id.loading_indicator);

            ViewModel = new NeolookViewModel(singlePatientViewArgs);

            _launchButton.Text = ViewModel.LaunchButtonText;
            _warningMessageTextView.Text = ViewModel.WarningText;
            this.OneWayBind(ViewModel, vm => vm.IsLoadingIndicatorVisible, v => v._loadingIndicator.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            // IsLaunchButtonVisible drives Enabled, not Visibility, so the button stays on screen
            // but is disabled when the flag is false.
            this.OneWayBind(ViewModel, vm => vm.IsLaunchButtonVisible, v => v._launchButton.Enabled, null, null).DisposeWith(ViewModel.Disposables);
            // Unlike the other bindings, this command binding is released with
            // OnDestroyViewDisposables instead of the view model's disposables.
            this.BindCommand(ViewModel, vm => vm.NeolookLaunchCommand, x => x._launchButton, nameof(_launchButton.Click)).DisposeWith(OnDestroyViewDisposables);
            ViewModel.WhenAnyValue(vm => vm.ErrorMessage).Subscribe(error =>
            {
                _errorMessageTextView.Text = error;
                // A null or empty message sets the error view to Gone, so it only takes up space
                // when there is an error to show.
                ViewHelper.SetIsVisible(_errorMessageTextView, !string.IsNullOrEmpty(error), ViewStates.Gone);
            }).DisposeWith(ViewModel.Disposables);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The view model is disposed after base teardown, and the Dispose helper then releases
            // the three widgets captured in OnCreateView.
            ViewModel.Dispose();

            Dispose(_launchButton);
            Dispose(_warningMessageTextView);
            Dispose(_errorMessageTextView);
        }
    }

}
