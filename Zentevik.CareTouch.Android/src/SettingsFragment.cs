/*
 * Shows and edits the patient-monitoring host and port and the device phone number on a preference
 * screen. Host and port are saved locally through ConnectionConfigurationMgr when shared
 * preferences change. The phone number is read from and written to the server with settings
 * requests. Each resume rewrites the shared preferences from the stored endpoint and asks the
 * server for the phone number; the reply updates the summary. Server subscriptions live only from
 * OnResume to OnPause. The communication service is started in OnCreateView and stopped in
 * OnDestroyView.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Preference;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Google.Android.Material.Snackbar;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using ISharedPreferences = Android.Content.ISharedPreferences;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace Zentevik.CareTouch.Android
{
    public class SettingsFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        /// <summary>
        /// Given to Snackbar.Make as a custom duration in milliseconds.
        /// </summary>
        private const int SnackbarErrorDisplayDuration = 6000;

        private const string PreferenceCategoryMobilitySettings = "PreferenceCategoryMobilitySettings";
        private const string HostnameKey = "PreferenceMobilityHostname";
        private const string PortKey = "PreferenceMobilityPort";
        private const string PhoneNumberKey = "PreferenceDevicePhoneNumber";
        private const string DevicePreferenceCategoryKey = "PreferenceCategoryDeviceSettings";

        private readonly CareTouchCommunicationService _communicationService = CareTouchCommunicationService.Instance;
        private readonly CompositeDisposable _onPauseDisposable = new();

        private PreferenceCategory _mobilitySettings;
        private EditTextPreference _hostnamePref;
        private EditTextPreference _portPref;
        private EditTextPreference _phoneNumberPref;
        private Snackbar _noConnectionErrorView;
        /// <summary>
        /// Set only while a phone-number write is pending, so connection failures are reported for
        /// that write and not at other times.
        /// </summary>
        private bool _waitingForResponse;

        /// <summary>
        /// Sets the stored text and shows it as the summary, or the not-configured label when the
        /// text is null or empty.
        /// </summary>
        private void UpdatePreferenceDialog(EditTextPreference preference, string text)
        {
            preference.Text = text;
            if (string.IsNullOrEmpty(text))
            {
                preference.Summary = AppResx.SettingsScreenNotConfigured;
            }
            else
            {
                preference.Summary = text;
            }
        }

        /// <summary>
        /// Shows the locally stored phone number, not the value just typed.
        /// </summary>
        private void ResetPhoneNumberPreference()
        {
            var phone = CareTouchProvider.Instance.GetAppStringSetting(ApplicationSettingType.PhoneNumber);
            UpdatePreferenceDialog(_phoneNumberPref, phone);
        }

        #region Fragment Overrides

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.preferences);

            var prefs = PreferenceScreen.SharedPreferences;
            // From here on, every write to these shared preferences, including the rewrites in
            // OnResume, passes through OnSharedPreferenceChanged.
            prefs.RegisterOnSharedPreferenceChangeListener(this);

            //Initialize prefs
            _mobilitySettings = (PreferenceCategory)FindPreference(PreferenceCategoryMobilitySettings);
            _mobilitySettings.Title = AppResx.SettingsScreenPatientMonitoringGroup;

            _hostnamePref = (EditTextPreference)FindPreference(HostnameKey);
            _hostnamePref.Title = AppResx.SettingsScreenPatientMonitoringHostname;
            _hostnamePref.DialogTitle = AppResx.SettingsScreenPatientMonitoringHostname;

            _portPref = (EditTextPreference)FindPreference(PortKey);
            _portPref.Title = AppResx.SettingsScreenPatientMonitoringPort;
            _portPref.DialogTitle = AppResx.SettingsScreenPatientMonitoringPort;

            _phoneNumberPref = (EditTextPreference)FindPreference(PhoneNumberKey);
            _phoneNumberPref.Title = AppResx.SettingsScreenPhoneNumber;
            _phoneNumberPref.DialogTitle = AppResx.SettingsScreenPhoneNumber;

            using (var devicePreference = (PreferenceCategory)FindPreference(DevicePreferenceCategoryKey))
            {
                devicePreference.Title = AppResx.SettingsScreenDeviceGroup;

                // The device group, which holds the phone number, is removed for servers older
                // than version 6. The using block disposes only the managed wrapper after removal.
                if (_communicationService.ServerVersion < 6)
                {
                    PreferenceScreen.RemovePreference(devicePreference);
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _communicationService.StartService(forceReconnect: false);

            _noConnectionErrorView = Snackbar.Make(Activity.FindViewById(global::Android.Resource.Id.Content), AppResx.SettingsScreenNoConnectionSettingsUpdate, SnackbarErrorDisplayDuration);
            _noConnectionErrorView.View.SetBackgroundColor(Color.DarkGray);

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // When the patient-monitoring settings are managed by device policy, the group is
            // disabled and its title gets a second line with the warning label in italic amber.
            var arePatientMonitoringSettingsManaged = RestrictionsHelper.ArePatientMonitoringSettingsManaged(Context);
            _mobilitySettings.Enabled = !arePatientMonitoringSettingsManaged;

            var title = AppResx.SettingsScreenPatientMonitoringGroup;
            if (arePatientMonitoringSettingsManaged)
            {
                var managedByMdmLabel = AppResx.MdmManagedSettingsWarning;
                _mobilitySettings.TitleFormatted = (title + "<br/><font color=\"#f4b942\"><i>" + managedByMdmLabel + "</i></font>").FromHtml();
            }
            else
            {
                _mobilitySettings.Title = title;
            }

            // Cleared on every resume so a write left pending before a pause does not later raise
            // the error.
            _waitingForResponse = false;
            _communicationService.SettingsResponseReceived
                .Subscribe(OnSettingsResponseReceived)
                .DisposeWith(_onPauseDisposable);
            _communicationService.ConnectionStatusChanged
                .Subscribe(OnConnectionStatusChanged)
                .DisposeWith(_onPauseDisposable);

            CareTouchProvider.Instance.GetPatientMonitoringEndpoint(out string hostname, out int port);

            ResetPhoneNumberPreference();

            // Clearing and rewriting host and port makes the editor report both keys as changed,
            // so the listener refreshes their summaries and passes them to
            // ConnectionConfigurationMgr.
            var editor = PreferenceScreen.SharedPreferences.Edit();
            editor.Clear();

            //Hostname
            editor.PutString(HostnameKey, hostname);

            //Port
            editor.PutString(PortKey, port.ToString());

            editor.Apply();

            var eventSettingsRequest = new EventSettingsRequest
            {
                RequestType = SettingsRequestType.Read,
                Platform = MobileDeviceTypes.Android,
            };
            // A read request with an empty phone entry asks the server for the current phone
            // number; the reply arrives in OnSettingsResponseReceived.
            eventSettingsRequest.DeviceSettings.Add(DeviceSettings.Phone_Number, string.Empty);
            _communicationService.SendMessage(eventSettingsRequest);
        }

        public override void OnPause()
        {
            base.OnPause();

            // Clear disposes the subscriptions made in OnResume but keeps the container usable, so
            // the next OnResume can add to it again.
            _onPauseDisposable.Clear();
        }

        public override void OnDestroyView()
        {
            _communicationService.StopService();

            var prefs = PreferenceScreen.SharedPreferences;
            prefs.UnregisterOnSharedPreferenceChangeListener(this);

            _mobilitySettings.Dispose();
            _hostnamePref.Dispose();
            _portPref.Dispose();
            _phoneNumberPref.Dispose();
            _noConnectionErrorView.Dispose();
            base.OnDestroyView();
        }

        #endregion

        #region ISharedPreferencesOnSharedPreferenceChangeListener Overrides

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            switch (key)
            {
                // The host is saved as typed, including an empty string.
                case HostnameKey:
                    var hostname = sharedPreferences.GetString(key, string.Empty);
                    UpdatePreferenceDialog(_hostnamePref, hostname);

                    ConnectionConfigurationMgr.Instance.UpdatePatientMonitoringHost(hostname);
                    break;
                case PortKey:
                    // NumberStyles.None accepts digits only: "8080" becomes 8080, while "", " 80"
                    // or "-1" fail. A failed parse stores int.MinValue, and the empty text shows
                    // the not-configured summary.
                    if (int.TryParse(sharedPreferences.GetString(key, string.Empty), NumberStyles.None, CultureInfo.InvariantCulture, out int port) && port != int.MinValue)
                    {
                        ConnectionConfigurationMgr.Instance.UpdatePatientMonitoringPort(port);
                        UpdatePreferenceDialog(_portPref, port.ToString());
                    }
                    else
                    {
                        ConnectionConfigurationMgr.Instance.UpdatePatientMonitoringPort(int.MinValue);
                        UpdatePreferenceDialog(_portPref, string.Empty);
                    }

                    break;
                case PhoneNumberKey:
                    var phoneNumber = sharedPreferences.GetString(key, string.Empty);
                    var currentPhoneNumber = CareTouchProvider.Instance.GetAppStringSetting(ApplicationSettingType.PhoneNumber);

                    // A new number is not kept locally. The display is reset to the stored number
                    // and a write request is sent; the server's reply then sets the shown value.
                    if (!StringHelper.IsExactlyEqual(phoneNumber, currentPhoneNumber))
                    {
                        ResetPhoneNumberPreference();
                        _waitingForResponse = true;

                        var eventSettingsRequest = new EventSettingsRequest
                        {
                            RequestType = SettingsRequestType.Write,
                            Platform = MobileDeviceTypes.Android,
                        };
                        eventSettingsRequest.DeviceSettings.Add(DeviceSettings.Phone_Number, phoneNumber);

                        _communicationService.SendMessage(eventSettingsRequest);
                    }

                    break;
            }
        }

        #endregion

        #region Other Events

        private void OnSettingsResponseReceived(EventSettingsResponse settingsResponse)
        {
            // A reply without a phone entry leaves the summary unchanged.
            if (settingsResponse.DeviceSettings.TryGetValue(DeviceSettings.Phone_Number, out string phoneNumber))
            {
                UpdatePreferenceDialog(_phoneNumberPref, phoneNumber);
            }
        }

        private void OnConnectionStatusChanged(ConnectionUpdateArgs args)
        {
            // Only certificate and authorization failures are reported, and only once per pending
            // write, because the flag is cleared after the snackbar is shown.
            if (args.Status == ConnectionStatuses.ConnectionFailedWrongCertificate ||
                args.Status == ConnectionStatuses.ConnectionFailedUnauthorized)
            {
                if (_waitingForResponse)
                {
                    _noConnectionErrorView.Show();
                    _waitingForResponse = false;
                }
            }
        }

        #endregion
    }
}
