/*
 * Shows the server and patient-monitoring connection settings as editable preferences and writes
 * them to an NFC tag as an NDEF message. Each time the view is created, OnCreateView reloads the
 * shared preferences from the current primary connection and monitoring endpoint, and the change
 * listener keeps each preference summary in step with its value. Pressing the save menu item calls
 * WriteToTag. It builds a MIME record from the stored preferences plus an application record and
 * writes both to the tag the activity last stored. If no tag is present yet, or the tag cannot be
 * connected, _writeToTag is set so that the next NfcTagDetected event from the activity retries
 * the write once.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Nfc;
using Android.Widget;
using AndroidX.Preference;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform.Android;
using System;
using System.IO;
using System.Xml;
using Zentevik.CareTouch.InfoObjects;
using static Zentevik.CareTouch.Business.Singleton;
using Android.Nfc.Tech;
using Java.IO;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Fragment providing the configuration user interface.
    /// </summary>
    public class NfcConfigureFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {

        #region Private Constants

        /// <summary>
        /// These keys must match the preference keys in the NfcConfigurationXML resource, because
        /// both FindPreference and the shared-preference reads look values up by them.
        /// </summary>
        private const string HostnameKey = "PreferenceMobilityHostname";
        private const string PortKey = "PreferenceMobilityPort";
        private const string MonitoringHostnameKey = "PreferenceMonitoringHostname";
        private const string MonitoringPortKey = "PreferenceMonitoringPort";
        private const string PreferenceCategoryServer = "PreferenceCategoryServer";
        private const string PreferenceCategoryMonitoring = "PreferenceCategoryMonitoring";
        /// <summary>
        /// Length of the feedback vibration after a successful NDEF write, passed to
        /// DeviceHelper.VibrateEx.
        /// </summary>
        private const int FeedbackVibrationDuration = 300;

        #endregion

        #region Private Fields

        private EditTextPreference _hostnamePref;
        private EditTextPreference _portPref;
        private EditTextPreference _monitoringHostnamePref;
        private EditTextPreference _monitoringPortPref;
        private PreferenceCategory _server;
        private readonly LogMgr _logMgr = LogMgr.Instance;
        /// <summary>
        /// Starts as -1, a value outside the named cases, until OnCreateView copies the primary
        /// connection's type; CreateRecord writes it as a short.
        /// </summary>
        private ConnectionInfoType _connectionType = (ConnectionInfoType)(-1);
        /// <summary>
        /// Set when a save found no tag or could not connect to it, so the next detected tag
        /// retries the write; OnStart and OnNfcTagDetected clear it.
        /// </summary>
        private bool _writeToTag = false;

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows the stored text as the summary, or the not-configured text when it is null or
        /// empty, so an empty port reads as not configured instead of blank.
        /// </summary>
        private void UpdatePreferenceDialog(EditTextPreference preference, string text)
        {
            preference.Text = text;
            if (string.IsNullOrEmpty(text))
                preference.Summary = AppResx.SettingsScreenNotConfigured;
            else
                preference.Summary = text;
        }

        /// <summary>
        /// Builds the configuration record from the values in the shared preferences rather than
        /// from the preference widgets. It therefore reflects what OnCreateView loaded plus any
        /// edits the dialogs have saved.
        /// </summary>
        private NdefRecord CreateRecord()
        {
            string hostname = PreferenceScreen.SharedPreferences.GetString(HostnameKey, string.Empty);
            string port = PreferenceScreen.SharedPreferences.GetString(PortKey, string.Empty);
            string monitoringHostname = PreferenceScreen.SharedPreferences.GetString(MonitoringHostnameKey, string.Empty);
            string monitoringPort = PreferenceScreen.SharedPreferences.GetString(MonitoringPortKey, string.Empty);
            NfcDataInfo nfcDataInfo = new NfcDataInfo();
            nfcDataInfo.Type = NfcDataType.Configuration;
            nfcDataInfo.Data.Add(NfcDataItemType.Hostname, hostname);
            nfcDataInfo.Data.Add(NfcDataItemType.Port, port);
            // The connection type is stored as its short number in text; for example, an enum
            // value of 2 becomes "2", which the receiving activity parses back with short.Parse.
            nfcDataInfo.Data.Add(NfcDataItemType.ConnectionType, ((short)_connectionType).ToString());
            // The monitoring endpoint is included only for the app-server type. For other types
            // both keys are absent, and the receiver then leaves its monitoring settings
            // untouched.
            if (_connectionType == ConnectionInfoType.CareTouchAppServer)
            {
                nfcDataInfo.Data.Add(NfcDataItemType.PatientMonitoringHostname, monitoringHostname);
                nfcDataInfo.Data.Add(NfcDataItemType.PatientMonitoringPort, monitoringPort);
            }
            using (MemoryStream memStream = new MemoryStream())
            {
                // The writer is disposed before the stream is read, so all the XML has been
                // flushed into the stream.
                using (XmlWriter writer = XmlWriter.Create(memStream, Parser.XmlWriteSettings))
                {
                    nfcDataInfo.ToXml(writer);
                }
                var xmlData = memStream.ToArray();
                // The payload is the XML with one extra leading byte; for example, 120 bytes of
                // XML give a 121-byte payload with the XML starting at offset 1.
                var payload = new byte[xmlData.Length + 1];
                payload[0] = 0x00; // Language not used
                System.Buffer.BlockCopy(xmlData, 0, payload, 1, xmlData.Length);
                // The MIME type is built from the package name. Android routes a scanned tag by
                // this type, so it has to match the intent filter of the receiving activity.
                var mimeType = "application/" + Context.PackageName;
                byte[] mimeBytes = System.Text.Encoding.UTF8.GetBytes(mimeType);
                // A MIME-media record with the MIME string as its type and an empty id.
                return new NdefRecord(NdefRecord.TnfMimeMedia, mimeBytes, new byte[0], payload);
            }
        }

        /// <summary>
        /// Writes the configuration to the stored tag. It formats a tag that lacks NDEF support and
        /// overwrites a tag that has it, and it reports every outcome with a toast. Only a
        /// completed NDEF overwrite ends in the saved toast and the vibration.
        /// </summary>
        private void WriteToTag()
        {
            try
            {
                // The application record makes Android open this package when the tag is scanned.
                // The configuration record comes first in the message.
                using (var aarRecord = NdefRecord.CreateApplicationRecord(Context.PackageName))
                using (var messageRecord = CreateRecord())
                using (var ndefMessage = new NdefMessage(new[] { messageRecord, aarRecord }))
                {
                    var tag = ((NfcConfigureActivity)Activity).GetTag;
                    // No tag has been scanned yet, so the request is remembered and the next
                    // detected tag triggers the write.
                    if (tag == null)
                    {
                        Toast.MakeText(Activity, AppResx.NfcDeploymentNfcTagNotFound, ToastLength.Short).Show();
                        _writeToTag = true;
                        return;
                    }

                    using (var ndef = Ndef.Get(tag))
                    {
                        // Ndef.Get returns null when the tag has no NDEF support, so the code
                        // tries to format the tag with the message instead.
                        if (ndef == null)
                        {
                            // NDEF is not supported
                            using (var ndefFormatable = NdefFormatable.Get(tag))
                            {
                                try
                                {
                                    ndefFormatable.Connect();
                                    // Format writes the message as part of formatting, so this
                                    // branch returns without the saved toast or the vibration.
                                    ndefFormatable.Format(ndefMessage);
                                    ndefFormatable.Close();
                                    Toast.MakeText(Activity, AppResx.NfcDeploymentNfcTagReformatted, ToastLength.Long).Show();
                                    return;
                                }
                                catch (System.Exception ex)
                                {
                                    _logMgr.LogInternally(ex.ToString(), EventLogSeverities.Error);
                                    Toast.MakeText(Activity, AppResx.NfcDeploymentInvalidFormatTag, ToastLength.Long).Show();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Size and writability are checked before connecting, so an unsuitable
                            // tag is rejected without any connection attempt.
                            if (ndefMessage.ByteArrayLength > ndef.MaxSize)
                            {
                                Toast.MakeText(Activity, AppResx.NfcDeploymentNfcTagTooSmallError, ToastLength.Long).Show();
                                return;
                            }

                            if (!ndef.IsWritable)
                            {
                                Toast.MakeText(Activity, AppResx.NfcDeploymentNfcReadonlyError, ToastLength.Long).Show();
                                return;
                            }

                            // Unlike other failures, an IOException on connect sets the retry flag
                            // instead of reporting a failed write.
                            try
                            {
                                ndef.Connect();
                            }
                            catch (Java.IO.IOException)
                            {
                                // Check if tag is somewhere on the phone but the not the antenna area
                                Toast.MakeText(Activity, AppResx.NfcDeploymentNfcTagNotFound, ToastLength.Short).Show();
                                _writeToTag = true;
                                return;
                            }
                            // Exceptions from writing or closing fall through to the outer catch,
                            // which logs them and reports a failed write.
                            ndef.WriteNdefMessage(ndefMessage);
                            ndef.Close();
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                _logMgr.LogInternally(ex.ToString(), EventLogSeverities.Error);
                Toast.MakeText(Activity,
                	AppResx.NfcDeploymentFailedToWriteError,
                	ToastLength.Short).Show();
                return;
            }

            // Reached only after the NDEF overwrite path has finished without an exception.
            Toast.MakeText(Activity, AppResx.NfcDeploymentConfigurationSaved, ToastLength.Short).Show();
            DeviceHelper.VibrateEx(DeviceHelper.GetVibrator(), FeedbackVibrationDuration);
        }

        #endregion

        #region Protected Methods


        /// <summary>
        /// Method called while fragment is created and resulting to create preference screen.
        /// </summary>
        /// <param name="savedInstanceState">Bundle containing activity's previously saved state.</param>
        /// <param name="rootKey"> rootKey of the tree.</param>
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.NfcConfigurationXML);

            // The listener is registered before OnCreateView rewrites the values, so those writes
            // fill in the summaries; OnDestroy unregisters it.
            PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);

            //get the preference fields
            _server = (PreferenceCategory)FindPreference(PreferenceCategoryServer);
            _server.Title = AppResx.ConfigurationScreenTitle;

            var monitor = (PreferenceCategory)FindPreference(PreferenceCategoryMonitoring);
            monitor.Title = AppResx.SettingsScreenPatientMonitoringGroup;

            _hostnamePref = (EditTextPreference)FindPreference(HostnameKey);
            _hostnamePref.Title = AppResx.SettingsScreenPatientMonitoringHostname;
            _hostnamePref.DialogTitle = AppResx.SettingsScreenPatientMonitoringHostname;

            _portPref = (EditTextPreference)FindPreference(PortKey);
            _portPref.Title = AppResx.SettingsScreenPatientMonitoringPort;
            _portPref.DialogTitle = AppResx.SettingsScreenPatientMonitoringPort;

            _monitoringHostnamePref = (EditTextPreference)FindPreference(MonitoringHostnameKey);
            _monitoringHostnamePref.Title = AppResx.SettingsScreenPatientMonitoringHostname;
            _monitoringHostnamePref.DialogTitle = AppResx.SettingsScreenPatientMonitoringHostname;

            _monitoringPortPref = (EditTextPreference)FindPreference(MonitoringPortKey);
            _monitoringPortPref.Title = AppResx.SettingsScreenPatientMonitoringPort;
            _monitoringPortPref.DialogTitle = AppResx.SettingsScreenPatientMonitoringPort;

        }

        /// <summary>
        /// Method called while the fragment's view is created.
        /// </summary>
        /// <param name="inflater">The LayoutInflater object that can be used to inflate any views in the fragment.</param>
        /// <param name="container">Container to which the fragment's view will be added</param>
        /// <param name="savedInstanceState">If non-null, this fragment is being re-created from a previous saved state as given here.</param>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Reloads the shared preferences from the live configuration each time the view is
            // created. Clear discards earlier edits, and the four keys are then written as
            // strings; for example, port 8080 is stored as "8080".
            var connectionInfo = ConnectionConfigurationMgr.Instance.PrimaryConnectionInfo;
            CareTouchProvider.Instance.GetPatientMonitoringEndpoint(out string host, out int port);
            var editor = PreferenceScreen.SharedPreferences.Edit();
            editor.Clear();

            editor.PutString(HostnameKey, connectionInfo.Hostname);
            editor.PutString(PortKey, connectionInfo.Port.ToString());
            editor.PutString(MonitoringHostnameKey, host);
            editor.PutString(MonitoringPortKey, port.ToString());

            // Apply updates the in-memory values at once and notifies the change listener, which
            // sets the summaries.
            editor.Apply();

            _connectionType = connectionInfo.ConnectionType;
            // For the device connection type the monitoring category is removed from the screen,
            // in line with CreateRecord, which writes monitoring values only for the app-server
            // type.
            if (_connectionType == ConnectionInfoType.CareTouchDevice)
            {
                PreferenceCategory monitor = (PreferenceCategory)FindPreference(PreferenceCategoryMonitoring);
                monitor.Title = AppResx.SettingsScreenPatientMonitoringGroup;
                PreferenceScreen.RemovePreference(monitor);
            }
            // Without this flag the fragment's save item is not added to the action bar.
            HasOptionsMenu = true;

            return base.OnCreateView(inflater, container, savedInstanceState);
        }


        /// <summary>
        /// Method called when fragment is started.
        /// </summary>
        public override void OnStart()
        {
            // Clearing the flag here stops a pending retry from an earlier visit from firing on
            // the first tag.
            _writeToTag = false;
            ((NfcConfigureActivity)Activity).NfcTagDetected += OnNfcTagDetected;
            base.OnStart();
        }

        /// <summary>
        /// Method called when fragment is stopped.
        /// </summary>
        public override void OnStop()
        {
            ((NfcConfigureActivity)Activity).NfcTagDetected -= OnNfcTagDetected;
            base.OnStop();
        }

        /// <summary>
        /// Method called when fragment is destroyed. 
        /// </summary>
        public override void OnDestroy()
        {
            // The listener is unregistered before the preference wrappers are disposed, so no
            // change callback can reach a disposed preference.
            PreferenceScreen.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
            _hostnamePref.Dispose();
            _portPref.Dispose();
            _monitoringHostnamePref.Dispose();
            _monitoringPortPref.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Method called while the action bar menu is created. 
        /// </summary>
        /// <param name="menu">The menu resource ID.</param>
        /// <param name="inflater">MenuInflater to inflate an XML menu resource.</param>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.NfcConfigureMenu, menu);
            // The save item's title comes from the resource strings, not from the menu XML.
            menu.FindItem(Resource.Id.ConfigureDeployButton).SetTitle(AppResx.NfcDeploymentSaveButton);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Method called when an item on actionbar is selected. 
        /// </summary>
        /// <param name="item">MenuItem which was selected.</param>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The save item is the only one handled here; all other items go to the base class.
            if (item.ItemId == Resource.Id.ConfigureDeployButton)
            {
                WriteToTag();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }


        #endregion

        #region ISharedPreferencesOnSharedPreferenceChangeListener Methods

        /// <summary>
        /// Method called while preferences change.
        /// </summary>
        /// <param name="sharedPreferences">Shared preferences holding the changed preference value.</param>
        /// <param name="key"> The key of the changed preference.</param>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // Any other key leaves pref null, so changes to other preferences are ignored.
            EditTextPreference pref = null;
            switch (key)
            {
                case HostnameKey:
                    pref = _hostnamePref;
                    break;
                case PortKey:
                    pref = _portPref;
                    break;
                case MonitoringHostnameKey:
                    pref = _monitoringHostnamePref;
                    break;
                case MonitoringPortKey:
                    pref = _monitoringPortPref;
                    break;
            }

            if (pref is not null)
            {
                // Only interested in the dialog preferences
                var text = sharedPreferences.GetString(key, string.Empty);
                UpdatePreferenceDialog(pref, text);
            }
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Retries only when an earlier save found no usable tag. The flag is cleared after
        /// WriteToTag returns, so even if that attempt sets it again, no further retry happens
        /// until the user saves again.
        /// </summary>
        private void OnNfcTagDetected(object sender, EventArgs e)
        {
            if (_writeToTag)
            {
                WriteToTag();
                _writeToTag = false;
            }
        }

        #endregion
    }
}
