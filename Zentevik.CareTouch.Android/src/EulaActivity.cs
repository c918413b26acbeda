/*
 * Shows the end-user licence agreement from a bundled asset and requires the user to tick an
 * agreement box before continuing. Pressing Continue with the box ticked records acceptance
 * through CareTouchProvider, starts the login activity and finishes this one. If acceptance was
 * already recorded, the box starts ticked and locked. An unticked box produces an error dialog
 * instead.
 */
using System;

using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text.Method;
using Android.Webkit;
using Android.Widget;
using Android.Views;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// The activity handles orientation, keyboard and screen-size changes itself, so rotating does
    /// not recreate it.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class EulaActivity : BaseCareTouchActivity
    {
        private CheckBox _agreeCheckBox;
        private Button _continueButton;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.EulaActivity);
            SupportActionBar.Title = Business.Resources.Resx.AppResx.EulaScreenTitle;

            var webView = FindViewById<WebView>(Resource.Id.webView);
            // The agreement text is loaded from a file in the app's assets.
            webView.LoadUrl("file:///android_asset/EULA.htm");

            var txtTermsAgreement = FindViewById<TextView>(Resource.Id.txtAgreement);
            txtTermsAgreement.Text = Business.Resources.Resx.AppResx.EulaActivityTermsAgreement;

            var txtPrivacyPolicyLink = FindViewById<TextView>(Resource.Id.txtPrivacyPolicyLink);
            // The privacy policy label is wrapped in an HTML link; LinkMovementMethod is needed
            // for a tap to follow it.
            txtPrivacyPolicyLink.TextFormatted = Utils.FromHtml("<a href=\"http://www.vendor.example/privacypolicy\">" + Zentevik.CareTouch.Business.Resources.Resx.AppResx.EulaActivityPrivacyPolicyLink + "</a>");
            txtPrivacyPolicyLink.MovementMethod = LinkMovementMethod.Instance;

            _agreeCheckBox = FindViewById<CheckBox>(Resource.Id.chkBoxAgree);
            _continueButton = FindViewById<Button>(Resource.Id.btnContinue);
            _continueButton.Text = Business.Resources.Resx.AppResx.EulaActivityContinue;
            _continueButton.Click += OnContinueClicked;
            
            // After an earlier acceptance the box is ticked and disabled, so Continue goes
            // straight through.
            var isEulaAccepted = CareTouchProvider.Instance.GetIsEulaAccepted();
            if (isEulaAccepted)
            {
                _agreeCheckBox.Checked = true;
                _agreeCheckBox.Enabled = false;
            }
        }

        protected override void OnDestroy()
        {
            // The widget wrappers kept in fields are released before the base teardown.
            _agreeCheckBox.Dispose();
            _continueButton.Dispose();

            base.OnDestroy();
        }

        void OnContinueClicked(object sender, EventArgs args)
        {
            if (_agreeCheckBox.Checked)
            {
                CareTouchProvider.Instance.SetEulaAccepted();

                var intent = new Intent(this, typeof(UserLoginActivity));
                StartActivity(intent);
                // Finishing removes the agreement screen, so going back from login does not return
                // here.
                Finish();
            }
            else
            {
                // With the box unticked, an error dialog is shown and the user stays on this
                // screen.
                new SimpleDialogFragmentEx(Business.Resources.Resx.AppResx.ApplicationError,
                Business.Resources.Resx.AppResx.EulaActivityErrorMessage,
                Business.Resources.Resx.AppResx.ApplicationOk).Show(SupportFragmentManager, "SimpleDialogFragmentEx");
            }
        }
    }
}
