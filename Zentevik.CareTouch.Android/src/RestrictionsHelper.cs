using Android.Content;
using Android.OS;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using System.Globalization;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    ///  Helper functions for MDM restrictions/settings.
    /// </summary>
    public sealed class RestrictionsHelper
    {
        private const string HostnameKey = "ServerHostname";
        private const string PortKey = "ServerPort";
        private const string MonitoringHostnameKey = "PatientMonitoringHostname";
        private const string MonitoringPortKey = "PatientMonitoringPort";

        /// <summary>
        /// Returns if a setting key is a string that exists.
        /// </summary>
        /// <param name="context">The current context.</param>
        /// <param name="setting">The setting key.</param>
        /// <returns>True if the setting key exists and is an actual string.</returns>
        private static bool DoesStringRestrictionExist(Context context, string setting)
        {
            RestrictionsManager restrictionManager = (RestrictionsManager)context.GetSystemService(Context.RestrictionsService);
            Bundle appRestrictions = restrictionManager.ApplicationRestrictions;
            // An empty bundle, a missing key, or an empty string all count as not managed.
            return !appRestrictions.IsEmpty && !string.IsNullOrEmpty(appRestrictions.GetString(setting));
        }

        /// <summary>
        /// Gets the currently set MDM settings.
        /// </summary>
        /// <param name="context">The current context (must be an Activity or ContextThemeWrapper).</param>
        public static void GetLatestMdmSettings(Context context)
        {
            RestrictionsManager restrictionManager = (RestrictionsManager)context.GetSystemService(Context.RestrictionsService);
            Bundle appRestrictions = restrictionManager.ApplicationRestrictions;
            if (!appRestrictions.IsEmpty)
            {
                string hostname = appRestrictions.GetString(HostnameKey);
                string monitoringHostname = appRestrictions.GetString(MonitoringHostnameKey);
                // GetInt reads a port pushed as an integer. A port pushed as a string is parsed
                // below and takes precedence.
                int port = appRestrictions.GetInt(PortKey);
                string portString = appRestrictions.GetString(PortKey, string.Empty);
                if (!string.IsNullOrEmpty(portString))
                {
                    // NumberStyles.None rejects signs and whitespace. If parsing fails, TryParse
                    // sets port to 0, which later falls back to the default.
                    int.TryParse(portString, NumberStyles.None, CultureInfo.InvariantCulture, out port);
                }

                int monitoringPort = appRestrictions.GetInt(MonitoringPortKey);
                string monitoringPortString = appRestrictions.GetString(MonitoringPortKey, string.Empty);
                if (!string.IsNullOrEmpty(monitoringPortString))
                {
                    int.TryParse(monitoringPortString, NumberStyles.None, CultureInfo.InvariantCulture, out monitoringPort);
                }

                if (!string.IsNullOrEmpty(hostname))
                {
                    ConnectionInfo currentPrimaryConnectionInfo = ConnectionConfigurationMgr.Instance.PrimaryConnectionInfo;

                    // The primary connection is rewritten only when the hostname or port actually
                    // changed, so an unchanged policy has no effect. The comparison uses the raw
                    // port, before 0 is replaced by the default.
                    if (!StringHelper.IsEqual(currentPrimaryConnectionInfo.Hostname, hostname) ||
                        currentPrimaryConnectionInfo.Port != port)
                    {
                        // A port of 0 means absent or unparseable, so the default server port is
                        // used.
                        if (port == 0)
                        {
                            port = EventDefinitions.DefaultServerPort;
                        }

                        ConnectionInfo newConnectionInfo = new ConnectionInfo
                        {
                            ConnectionType = ConnectionInfoType.Manual,
                            Hostname = hostname,
                            Port = port,
                        };

                        ConnectionConfigurationMgr.Instance.SetPrimaryConnectionDetails(newConnectionInfo);
                    }
                }

                // The monitoring connection is updated every time a hostname is present, without
                // comparing it to the current values, unlike the primary connection.
                if (!string.IsNullOrEmpty(monitoringHostname))
                {
                    // A port of 0 means absent or unparseable, so the default monitoring port is
                    // used.
                    if (monitoringPort == 0)
                    {
                        monitoringPort = EventDefinitions.DefaultPatientMonitoringPort;
                    }

                    ConnectionConfigurationMgr.Instance.UpdatePatientMonitoringConnection(monitoringHostname, monitoringPort);
                }
            }
        }

        /// <summary>
        /// Returns true if the MDM server hostname exists or server settings have been set via restrictions.
        /// </summary>
        public static bool AreServerSettingsManaged(Context context)
        {
            return DoesStringRestrictionExist(context, HostnameKey);
        }
        /// <summary>
        /// Returns true if the MDM patient monitoring hostname has been set via restrictions.
        /// </summary>
        public static bool ArePatientMonitoringSettingsManaged(Context context)
        {
            return DoesStringRestrictionExist(context, MonitoringHostnameKey);
        }
    }
}
