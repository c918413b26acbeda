/*
 * Carries the identifiers, default title, sequence number and timestamp for the save wavestrip
 * popup; each string starts empty and the timestamp starts at DateTimeOffset.MinValue.
 */
using System;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the save wavestrip popup.
    /// </summary>
    public class SaveWavestripArguments
    {
        public String PatientId { get; set; } = String.Empty;
        public String AlarmId { get; set; } = String.Empty;
        public String StayId { get; set; } = String.Empty;
        public String DefaultTitle { get; set; } = String.Empty;
        public ulong Sequence { get; set; }
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.MinValue;
    }
}
