/*
 * Builds and drives the change-password screen by inflating its layout, reading JSON screen
 * arguments from the fragment's arguments, and creating a ChangePasswordViewModel from them. The
 * view model supplies static text once, then ReactiveUI bindings keep loading, button state, the
 * three password fields, the update command and the error message in step with it. OnDestroyView
 * disposes the view model and every cached view, so the fields are only valid between OnCreateView
 * and OnDestroyView.
 */
using System;
using System.Reactive.Disposables;
using AndroidX.AppCompat.App;
using ReactiveUI;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class ChangePasswordFragment : CareTouchFragmentReactive<ChangePasswordViewModel>
    {
        /// <summary>
        /// View references are cached in OnCreateView and released in OnDestroyView, so they are
        /// only usable while the view exists.
        /// </summary>
        private TextView _instructionTextView;
        private TextView _complexityRequirementTextView;
        private TextView _errorTextView;

        private TextInputLayout _originalPasswordInputLayout;
        private TextInputEditText _originalPasswordView;

        private TextInputLayout _newPasswordInputLayout;
        private TextInputEditText _newPasswordView;

        private TextInputLayout _confirmPasswordInputLayout;
        private TextInputEditText _confirmPasswordView;

        private Button _updateButton;
        private ProgressBar _loadingIndicator;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passing false for attachToRoot returns the inflated layout unattached, because the
            // fragment host attaches the returned view itself.
            var rootView = inflater.Inflate(Resource.Layout.fragment_change_password, container, false);

            // get view references
            _instructionTextView = rootView.FindViewById<TextView>(Resource.Id.instruction_text);

            _complexityRequirementTextView =
                rootView.FindViewById<TextView>(Resource.Id.password_complexity_requirement_text);

            _errorTextView = rootView.FindViewById<TextView>(Resource.Id.error_message_display_view);

            _originalPasswordView = rootView.FindViewById<TextInputEditText>(Resource.Id.original_password_value_input_view);
            _newPasswordView = rootView.FindViewById<TextInputEditText>(Resource.Id.new_password_value_input_view);
            _confirmPasswordView = rootView.FindViewById<TextInputEditText>(Resource.Id.confirm_password_value_input_view);
            
            _originalPasswordInputLayout = rootView.FindViewById<TextInputLayout>(Resource.Id.original_password_value_input_layout);
            _newPasswordInputLayout = rootView.FindViewById<TextInputLayout>(Resource.Id.new_password_value_input_layout);
            _confirmPasswordInputLayout = rootView.FindViewById<TextInputLayout>(Resource.Id.confirm_password_value_input_layout);

            _updateButton = rootView.FindViewById<Button>(Resource.Id.change_password_button);
            _loadingIndicator = rootView.FindViewById<ProgressBar>(Resource.Id.loading_indicator);

            // get arguments
            var argsJson = Arguments.GetString(IntentKeys.JsonSerializedArguments);
            // The fragment must be created with arguments holding the serialized screen arguments
            // under this key, or Arguments or argsJson is null here and view model creation cannot
            // proceed.
            var argsModel = JsonConvert.DeserializeObject<ChangePasswordScreenArguments>(argsJson);

            // create view model
            ViewModel = new ChangePasswordViewModel(argsModel);

            // Title and label texts are set once rather than bound, so later changes to these view
            // model values do not reach the screen.
            BaseActivity.SupportActionBar.Title = ViewModel.ScreenTitle;

            _instructionTextView.Text = ViewModel.UserInstructionsText;
            _complexityRequirementTextView.Text = ViewModel.PasswordComplexityRequirement;
            _originalPasswordInputLayout.Hint = ViewModel.OriginalPasswordFieldLabel;
            _newPasswordInputLayout.Hint = ViewModel.NewPasswordFieldLabel;
            _confirmPasswordInputLayout.Hint = ViewModel.ConfirmPasswordFieldLabel;
            _updateButton.Text = ViewModel.ChangePasswordButtonText;
            
            // bindings
            this.OneWayBind(ViewModel,
                vm => vm.IsLoadingVisible,
                view => view._loadingIndicator.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Invisible)
                .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsUpdateButtonEnabled,
                view => view._updateButton.Enabled)
                .DisposeWith(ViewModel.Disposables);

            // The command binding is disposed with the fragment's view-lifetime disposables, while
            // the other bindings go with the view model's disposables.
            this.BindCommand(ViewModel,
                vm => vm.ChangePasswordCommand,
                x => x._updateButton, nameof(_updateButton.Click))
                .DisposeWith(OnDestroyViewDisposables);

            // Two-way bindings copy each keystroke into the view model and push view model changes
            // back into the field, so the command reads current text without querying the views.
            this.Bind(ViewModel,
                vm => vm.OriginalPasswordValue,
                view => view._originalPasswordView.Text)
                .DisposeWith(ViewModel.Disposables);

            this.Bind(ViewModel,
                vm => vm.NewPasswordValue,
                view => view._newPasswordView.Text)
                .DisposeWith(ViewModel.Disposables);

            this.Bind(ViewModel,
                vm => vm.ConfirmPasswordValue,
                view => view._confirmPasswordView.Text)
                .DisposeWith(ViewModel.Disposables);

            // The error view shows whatever ErrorMessage holds and is hidden for null or empty
            // text, so an empty string clears it.
            ViewModel
                .WhenAnyValue(vm => vm.ErrorMessage)
                .Subscribe(error =>
                {
                    _errorTextView.Text = error;
                    // Gone is used as the hidden state here, unlike the loading indicator, so a
                    // hidden error takes no layout space; for example, an error of "" yields false
                    // and collapses the view.
                    _errorTextView.SetIsVisible(!string.IsNullOrEmpty(error), ViewStates.Gone);
                })
                .DisposeWith(ViewModel.Disposables);

            return rootView;
        }

        public override void OnDestroyView()
        {
            // The view model is disposed first, before the view references its bindings write to
            // are released.
            ViewModel.Dispose();

            Dispose(_instructionTextView);
            Dispose(_complexityRequirementTextView);
            Dispose(_errorTextView);

            Dispose(_originalPasswordView);
            Dispose(_newPasswordView);
            Dispose(_confirmPasswordView);

            Dispose(_originalPasswordInputLayout);
            Dispose(_newPasswordInputLayout);
            Dispose(_confirmPasswordInputLayout);

            Dispose(_updateButton);
            Dispose(_loadingIndicator);

            // The base call comes last, after all view references and the view model have been
            // released.
            base.OnDestroyView();
        }
    }
}
