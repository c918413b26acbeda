/*
 * Runs when Android dispatches an NDEF tag whose MIME record matches the filter. It reads the
 * configuration XML from the tag, applies it as the primary connection and patient monitoring
 * endpoint, and then closes. OnCreate does all the work: it vibrates, takes the first NDEF
 * message, parses each MIME record through Parser into NfcDataInfo and passes the result to
 * ProcessNfcData. That method routes configuration data to ProcessConfigurationNfcData, which
 * refuses to act while a user is logged on and otherwise stores the settings and restarts the
 * login screen. The dialog theme and the final Finish make the activity a brief overlay.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Zentevik.CareTouch.Business;
using Android.Provider;
using Android.OS;
using Zentevik.CareTouch.Business.Resources.Resx;
using Android.Widget;
using CareEvent.EventCommunication.Model;
using static Zentevik.CareTouch.Business.Singleton;
using System.IO;
using System.Xml;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using AndroidX.AppCompat.App;
using Android.Nfc;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Activity started when an NFC tag holding configuration data is scanned.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask,
              Theme = "@style/Theme.AppCompat.Dialog",
              Exported = true)]
    [IntentFilter(new[] { NfcAdapter.ActionNdefDiscovered },
              Categories = new[] { Intent.CategoryDefault },
              DataMimeType = "application/com.zentevik.caretouch.b00")]
    public class NfcScanReceiveActivity : AppCompatActivity
    {

        #region Private Fields

        private readonly LogMgr _logMgr = LogMgr.Instance;

        #endregion


        #region Private Constants

        // Length of the vibration given each time a matching tag launches the activity.
        private const int FeedbackVibrationDuration = 300;

        #endregion


        #region Private Methods

        // Only configuration data is understood; any other type is reported as a read failure.
        private void ProcessNfcData(NfcDataInfo nfcDataInfo)
        {
            if (nfcDataInfo.Type == NfcDataType.Configuration)
            {
                ProcessConfigurationNfcData(nfcDataInfo);
            }
            else
            {
                Toast.MakeText(this, AppResx.NfcDeploymentFailedToReadError, ToastLength.Short).Show();
            }
        }

        private void ProcessConfigurationNfcData(NfcDataInfo nfcDataInfo)
        {
            // do not add configuration while loggedin
            if (AuthenticationMgr.Instance.UserStatus != UserStatuses.NotLoggedOn)
            {
                Toast.MakeText(this,
                    AppResx.NfcDeploymentLoadFailedUserLoggedIn,
                    ToastLength.Short).Show();
                return;
            }
            try
            {
                // Values missing from the tag keep their ConnectionInfo defaults. A malformed port
                // or type makes int.Parse or short.Parse throw, and the catch reports this as a
                // read failure before anything is stored.
                var connectionInfo = new ConnectionInfo();
                string monitoringHostname = string.Empty;
                string monitoringPort = string.Empty;
                // Stays int.MinValue when the tag has no monitoring port or an empty one.
                int patMonitorPort = int.MinValue;
                if (nfcDataInfo.Data.TryGetValue(NfcDataItemType.Hostname, out string hostname))
                {
                    connectionInfo.Hostname = hostname;
                }
                if (nfcDataInfo.Data.TryGetValue(NfcDataItemType.Port, out string port) && !string.IsNullOrEmpty(port))
                {
                    connectionInfo.Port = int.Parse(port);
                }
                if (nfcDataInfo.Data.TryGetValue(NfcDataItemType.ConnectionType, out string connectionType))
                {
                    connectionInfo.ConnectionType = (ConnectionInfoType)short.Parse(connectionType);
                }
                nfcDataInfo.Data.TryGetValue(NfcDataItemType.PatientMonitoringHostname, out monitoringHostname);
                if (nfcDataInfo.Data.TryGetValue(NfcDataItemType.PatientMonitoringPort, out monitoringPort) && !string.IsNullOrEmpty(monitoringPort))
                {
                    patMonitorPort = int.Parse(monitoringPort);
                }
                ConnectionConfigurationMgr.Instance.SetPrimaryConnectionDetails(connectionInfo);
                // The monitoring settings are updated when either value is present; for example, a
                // hostname without a port passes int.MinValue as the port.
                if (!string.IsNullOrEmpty(monitoringHostname) || !string.IsNullOrEmpty(monitoringPort))
                {
                    ConnectionConfigurationMgr.Instance.UpdatePatientMonitoringConnection(monitoringHostname, patMonitorPort);
                }

                // ClearTop removes any activities above an existing login screen, and NewTask lets
                // it start from this dialog activity, which is about to finish.
                var logonIntent = new Intent(this, typeof(UserLoginActivity));
                logonIntent.PutExtra("IdentificationActivity.RestartActivityKey", true);
                logonIntent.AddFlags(ActivityFlags.ClearTop);
                logonIntent.AddFlags(ActivityFlags.NewTask);
                StartActivity(logonIntent);

                Toast.MakeText(this, AppResx.NfcDeploymentConfigurationLoaded, ToastLength.Short).Show();
            }
            catch (System.Exception ex)
            {
                _logMgr.LogInternally(ex.ToString(), EventLogSeverities.Error);
                Toast.MakeText(this,
                    AppResx.NfcDeploymentFailedToReadError,
                    ToastLength.Short).Show();
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Method called when application data is to be restored.
        /// </summary>
        /// <param name="savedInstanceState"> Application state to be restored</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Vibrates on every launch, before the intent or its data has been checked.
            DeviceHelper.VibrateEx(DeviceHelper.GetVibrator(), FeedbackVibrationDuration);
            if (NfcAdapter.ActionNdefDiscovered.Equals(this.Intent.Action))
            {
                // Android puts the discovered NDEF messages in this extra; only the first message
                // is read.
                var rawMesages = Intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);
                if (rawMesages.Length > 0)
                {
                    foreach (var record in ((NdefMessage)rawMesages[0]).GetRecords())
                    {
                        // Only MIME records are parsed, so the application record the writer adds
                        // is skipped.
                        if (record.Tnf == NdefRecord.TnfMimeMedia)
                        {
                            var nfcDataInfo = new NfcDataInfo();
                            var payload = record.GetPayload();
                            if (payload.Length > 0)
                            {
                                Exception exception = null;
                                // Parser.ProcessMessageBlock turns the raw payload into the bytes
                                // that are read as XML; if it returns an exception, parsing is
                                // skipped and the error branch runs.
                                payload = Parser.ProcessMessageBlock(payload, out bool isFullPayload, out exception);
                                if (exception == null)
                                {
                                    try
                                    {
                                        using (var reader = new MemoryStream(payload))
                                        using (var xmlReader = XmlReader.Create(reader, Parser.XmlReadSettings))
                                        {
                                            nfcDataInfo.FromXml(xmlReader);
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        // Parse errors are stored in the same variable, so both
                                        // kinds of failure share one log-and-toast path.
                                        exception = ex;
                                    }
                                }
                                if (exception == null)
                                {
                                    // Each MIME record is processed in turn, so a message with
                                    // several of them applies each one.
                                    ProcessNfcData(nfcDataInfo);
                                }
                                else
                                {
                                    _logMgr.LogInternally(exception.ToString(), EventLogSeverities.Error);
                                    Toast.MakeText(this,
                                        AppResx.NfcDeploymentFailedToReadError,
                                        ToastLength.Short).Show();
                                }
                            }
                        }
                    }
                }
            }
            // The activity always finishes, whether or not a message was found, so the dialog
            // never stays on screen.
            Finish();
        }

        /// <summary>
        /// Method called when activity is started.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Method called when activity is resuming.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Method called when activity is paused.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Method called when activity is stopped.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Method called when activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion
    }
}
