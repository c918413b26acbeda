using CareEvent.EventCommunication.Model;
using Zentevik.Platform;
using System;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the conversation view.
    /// </summary>
    public class ConversationScreenArguments
    {
        public EventInfo AttachedEvent { get; set; }
        /// <summary>
        /// Starts as an empty list. ConversationId is Guid.Empty until it is set.
        /// </summary>
        public GuidList UsersInConversation{ get; set; } = new GuidList();
        public Guid ConversationId { get; set; } = Guid.Empty;
    }
}
