using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A ringtone the server offers. RawData is the audio as Base64 and is only filled in by a
    /// GetAudioFileResponse.
    /// </summary>
    [Serializable]
    public class EventRingtone
    {
        public EventRingtone(Guid id, string name)
            : this(id, name, string.Empty)
        {
        }

        public EventRingtone(Guid id, string name, string rawData)
        {
            Id = id;
            Name = name;
            RawData = rawData;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string RawData { get; set; }

        /// <summary>
        /// True for a ringtone that ships with the app rather than one downloaded from the server.
        /// </summary>
        public bool IsFactory { get; set; }
    }
}
