/*
 * A serializable log entry: each instance gets a fresh Guid and the local time of creation, and
 * starts as Information severity and the Log type; the parameterless constructor chains with an
 * empty message.
 */
using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// One log entry sent to the server with an EventLogRequest.
    /// </summary>
    [Serializable]
    public class EventLog
    {
        public EventLog()
            : this(string.Empty)
        {
        }

        public EventLog(string log)
        {
            Log = log;
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Log { get; set; }

        public DateTime CreateTime { get; set; } = DateTime.Now;

        public EventLogSeverities Severity { get; set; } = EventLogSeverities.Information;

        public EventLogTypes LogType { get; set; } = EventLogTypes.Log;
    }
}
