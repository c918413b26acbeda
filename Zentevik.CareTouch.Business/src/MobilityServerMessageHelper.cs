using System.Globalization;
using System.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Reads the Mobility server's settings and patient messages into what the screens show. The
    /// patient strings are HTML, which the views turn into styled text.
    /// </summary>
    public static class MobilityServerMessageHelper
    {
        private const string BedLabelAndPatientNameFormat = "<font color=\"{2}\"><b>{0}</b></font> <font color=\"{3}\">{1}</font>";
        private const string PatientInfoFormat = "<b>{0}</b> {1}";
        private const string SettingEnabledValue = "1";
        private const int SecondsPerMinute = 60;

        /// <summary>
        /// The bed label and the patient name, each in its own colour (colours as "#rrggbb").
        /// </summary>
        public static string GetFormattedBedLabelAndPatientName(string bedLabel, string patientName, string bedLabelColor, string patientNameColor)
        {
            return StringHelper.Format(BedLabelAndPatientNameFormat, bedLabel, patientName, bedLabelColor, patientNameColor);
        }

        /// <summary>
        /// The bed label and the patient name of a patient update. The location's label is shown
        /// when it has one; without an update the location's patient is shown.
        /// </summary>
        public static string GetPatientInfoString(MobilePatientUpdateResponse patientUpdate, EventLocation location)
        {
            var bedLabel = location?.GetDisplayBedLabel();
            var patientName = location?.Patient.DisplayName ?? string.Empty;

            if (patientUpdate != null)
            {
                GetPatientInfoString(patientUpdate.Patient, out var updateBedLabel, out patientName);
                if (string.IsNullOrEmpty(bedLabel))
                {
                    bedLabel = updateBedLabel;
                }
            }

            return StringHelper.Format(PatientInfoFormat, bedLabel, patientName);
        }

        /// <summary>
        /// The patient's bed label (the identifier shown in the bed lists) and display name.
        /// </summary>
        public static void GetPatientInfoString(MobilePatient patient, out string patientIdentifier, out string patientName)
        {
            patientIdentifier = patient.Bed.GetDisplayBedLabel();
            patientName = patient.Info.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// The server's authentication timeout (sent in seconds) in whole minutes; 0, meaning no
        /// timeout, when the server sends none.
        /// </summary>
        public static ushort GetTimeoutValue(MobileSettingsResponse settings)
        {
            var value = GetSettingValue(settings, MobileSettingTypes.AuthenticationTimeout);
            return ushort.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var seconds)
                ? (ushort)(seconds / SecondsPerMinute)
                : (ushort)0;
        }

        /// <summary>
        /// True when the server asks for a password ("1"): the client then authenticates instead of
        /// identifying with the user name alone.
        /// </summary>
        public static bool IsPasswordRequired(MobileSettingsResponse settings)
        {
            return GetSettingValue(settings, MobileSettingTypes.IsAuthenticationRequired) == SettingEnabledValue;
        }

        private static string GetSettingValue(MobileSettingsResponse settings, MobileSettingTypes settingType)
        {
            return settings.Settings.FirstOrDefault(x => x.SettingType == settingType)?.SettingValue;
        }
    }
}
