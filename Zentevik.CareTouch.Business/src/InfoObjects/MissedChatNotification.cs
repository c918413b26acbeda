using System;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// A chat message that arrived while its conversation was not shown. Time is in Unix
    /// milliseconds.
    /// </summary>
    public class MissedChatNotification
    {
        public Guid ConversationId { get; set; }

        public long Time { get; set; }

        public string Sender { get; set; }

        public int NumberOfPeople { get; set; }

        public string GroupName { get; set; }

        public string Message { get; set; }
    }
}
