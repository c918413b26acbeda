using System;
using CareEvent.EventCommunication.Model;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// Contains several translation methods used to convert <see cref="CareEvent.EventCommunication.Model.EventInfo"/> objects to human readable strings.
    /// </summary>
    public sealed class EventDataFormatter
    {
        private const string LocationAndNameSeparator = ": ";

        /// <summary>
        /// Twelve-hour pattern with an AM/PM designator taken from the supplied culture; hours are
        /// not zero padded, e.g. 9:05:07 PM.
        /// </summary>
        private const string DateTimeFormat12 = "h:mm:ss tt";

        /// <summary>
        /// Twenty-four-hour pattern without zero padding on the hour, e.g. 21:05:07 or 9:05:07.
        /// </summary>
        private const string DateTimeFormat24 = "H:mm:ss";

        /// <summary>
        /// Returns a location combination with the patient's name, as a displayable string. This will combine the <see cref="CareEvent.EventCommunication.Model.EventInfo.MobileLocation"/>
        /// of the <see cref="CareEvent.EventCommunication.Model.EventInfo"/> with the <see cref="CareEvent.EventCommunication.Model.EventInfo.PatientDisplayName"/>.
        /// </summary>
        public static string GetFormattedLocation(EventInfo eventInfo)
            => GetFormattedLocation(eventInfo.MobileLocation, eventInfo.PatientDisplayName);

        /// <summary>
        /// Returns a location combination with the patient's name, as a displayable string.
        /// </summary>
        /// <returns>A <see cref="string"/>.</returns>
        public static string GetFormattedLocation(string location, string patientName)
        {
            // An empty or null location yields an empty string even when a patient name is
            // present, so a name is never shown without its location.
            if (string.IsNullOrEmpty(location)) return string.Empty;
            // With a location but no name, the location is returned alone with no trailing
            // separator, e.g. "Room 4" rather than "Room 4: ".
            if (string.IsNullOrEmpty(patientName)) return location;
            return location + LocationAndNameSeparator + patientName;
        }

        /// <summary>
        /// Returns the time of the event, as a displayable string.
        /// </summary>
        /// <returns>A <see cref="string"/> representing the <see cref="CareEvent.EventCommunication.Model.EventInfo.EventTime"/>.</returns>
        public static string GetFormattedTimeString(EventInfo eventInfo, System.IFormatProvider culture, bool isMilitaryTime = false)
            => GetFormattedTimeString(eventInfo.EventTime.DateTime, culture, isMilitaryTime);

        /// <summary>
        /// Formats only the time of day; the date part is dropped. The culture controls the AM/PM
        /// designator and is passed straight to ToString.
        /// </summary>
        public static string GetFormattedTimeString(DateTime datetime, IFormatProvider culture, bool isMilitaryTime = false)
        {
            if(isMilitaryTime)
                return datetime.ToString(DateTimeFormat24, culture);
            return datetime.ToString(DateTimeFormat12, culture);
        }

        /// <summary>
        /// Returns the header of the event, as a displayable string. If a custom <see cref="CareEvent.EventCommunication.Model.EventInfo.Header"/> field is
        /// present, this will be returned alone. Should nothing exist there, it will utilize the <see cref="CareEvent.EventCommunication.Model.EventInfo.Text"/>
        /// field instead.
        /// </summary>
        /// <returns>A <see cref="string"/>.</returns>
        public static string GetEventHeaderString(EventInfo eventInfo)
        {
            // An empty header counts as absent, so the text field is used for both null and empty
            // headers.
            if (!string.IsNullOrEmpty(eventInfo.Header))
                return eventInfo.Header;
            return eventInfo.Text;
        }

        /// <summary>
        /// Returns the patient's display name, as a displayable string.
        /// </summary>
        /// <returns>A <see cref="string"/> representing the <see cref="CareEvent.EventCommunication.Model.EventInfo.PatientDisplayName"/>.</returns>
        public static string GetFormattedPatientDisplayName(EventInfo eventInfo)
            => eventInfo.PatientDisplayName;
    }
}
