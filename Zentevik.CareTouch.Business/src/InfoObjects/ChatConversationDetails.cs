using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// The users of a chat conversation as seen by the current user. The recipients are all users
    /// of the conversation except the current user. A temporary conversation has no id from the
    /// server yet.
    /// </summary>
    public class ChatConversationDetails
    {
        public ChatConversationDetails(Guid currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public Guid CurrentUserId { get; }

        public Guid ConversationId { get; set; }

        public bool IsTemporary { get; set; }

        public Dictionary<Guid, EventUser> UsersInConversation { get; set; } = new Dictionary<Guid, EventUser>();

        /// <summary>
        /// Per recipient, the last of the current user's messages it has received and read.
        /// </summary>
        public Dictionary<Guid, UserMessageStatusTimes> UsersToStatusTimesDictionary { get; set; } = new Dictionary<Guid, UserMessageStatusTimes>();

        public GuidList UserIds
        {
            get
            {
                var userIds = new GuidList();
                userIds.AddRange(UsersInConversation.Keys);
                return userIds;
            }
        }

        public GuidList RecipientUserIds
        {
            get
            {
                var recipientIds = new GuidList();
                recipientIds.AddRange(UsersInConversation.Keys.Where(x => x != CurrentUserId));
                return recipientIds;
            }
        }

        public List<EventUser> RecipientUsers => UsersInConversation.Where(x => x.Key != CurrentUserId).Select(x => x.Value).ToList();

        public List<string> UsersDisplayNames => RecipientUsers.Select(x => x.DisplayName).ToList();
    }
}
