using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// The result of a request: its code, an optional text and the subject it concerns.
    /// </summary>
    [Serializable]
    public class EventResult
    {
        public EventResults Result { get; set; } = EventResults.Success;

        public string ResultText { get; set; } = string.Empty;

        public string ResultSubject { get; set; } = string.Empty;
    }
}
