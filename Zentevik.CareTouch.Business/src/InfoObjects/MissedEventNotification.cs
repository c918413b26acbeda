using System;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// An event or lab result that arrived while the user did not look at it. Time is in Unix
    /// milliseconds.
    /// </summary>
    public class MissedEventNotification
    {
        public Guid EventId { get; set; }

        public long Time { get; set; }

        public EventKinds Kind { get; set; }

        public EventSeverities Severity { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }
    }
}
