using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Chat messages and conversations. A conversation is known by its id and by the set of its
    /// users. Messages not yet sent (a Sending text, a Draft provider note) are kept but not listed.
    /// </summary>
    public partial class CareTouchProvider
    {
        private const string MessageColumns = "SELECT Xml, ConversationId, SequenceId, Status, AttachedProviderNoteId FROM ChatMessages WHERE ";

        // Listed messages: those past Unknown, Draft and Sending (bound as @p0 to @p2).
        private const string ListedMessages = "Status NOT IN (@p0, @p1, @p2)";

        private static readonly object[] UnsentStatuses = { (int)MessageStatuses.Unknown, (int)MessageStatuses.Draft, (int)MessageStatuses.Sending };

        public ChatMessage GetMessage(Guid messageId)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return ReadMessages(cmd, "Id = @p0", messageId).FirstOrDefault();
            }
        }

        /// <summary>
        /// The listed messages of a conversation from the given sequence id on (-1 for all), in order.
        /// </summary>
        public ChatMessageList GetMessages(Guid conversationId, long fromSequenceId)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return ReadMessages(cmd, ListedMessages + " AND ConversationId = @p3 AND SequenceId >= @p4 ORDER BY SequenceId, DateTime",
                    UnsentStatuses.Concat(new object[] { conversationId, fromSequenceId }).ToArray());
            }
        }

        /// <summary>
        /// The newest listed message of each conversation, newest conversation first.
        /// </summary>
        public ChatMessageList GetLastChatMessagesForUser()
        {
            var lastMessages = new ChatMessageList();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                foreach (var message in ReadMessages(cmd, ListedMessages + " ORDER BY SequenceId DESC, DateTime DESC", UnsentStatuses))
                {
                    if (!lastMessages.Any(x => x.ConversationId == message.ConversationId))
                    {
                        lastMessages.Add(message);
                    }
                }
            }
            return lastMessages;
        }

        /// <summary>
        /// The text being written in a conversation, kept while it is Sending.
        /// </summary>
        public ChatMessage GetPendingMessage(Guid conversationId)
        {
            return ReadLatestMessage(conversationId, MessageStatuses.Sending, "ContentType <> @p2");
        }

        public ChatMessage GetPendingProviderNoteMessage(Guid conversationId)
        {
            return ReadLatestMessage(conversationId, MessageStatuses.Draft, "ContentType = @p2");
        }

        /// <summary>
        /// Stores or replaces a message. A message still Unknown is stored, and handed back, as a
        /// Draft. A message without a conversation id gets the one of its users' conversation. When the
        /// conversation was not known, it is created from the message's users and false is returned.
        /// </summary>
        public bool StoreChatMessage(ref ChatMessage message, Guid currentUserId)
        {
            if (message.Status == MessageStatuses.Unknown)
            {
                message.Status = MessageStatuses.Draft;
            }

            bool isKnownConversation;
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                var userIds = GetMessageUsers(message);
                userIds.Add(currentUserId);
                if (message.ConversationId == Guid.Empty)
                {
                    message.ConversationId = FindConversationId(cmd, userIds);
                }

                isKnownConversation = Convert.ToInt32(Scalar(cmd, "SELECT COUNT(*) FROM Conversations WHERE ConversationId = @p0", message.ConversationId)) != 0;
                if (!isKnownConversation)
                {
                    if (message.ConversationId == Guid.Empty)
                    {
                        message.ConversationId = Guid.NewGuid();
                    }
                    WriteConversation(cmd, message.ConversationId, userIds, false);
                }
                WriteMessage(cmd, message);
                db.Commit();
            }
            return isKnownConversation;
        }

        /// <summary>
        /// Stores messages of known conversations as they are.
        /// </summary>
        public void StoreChatMessages(ChatMessageList messages)
        {
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var message in messages)
                {
                    WriteMessage(cmd, message);
                }
                db.Commit();
            }
        }

        public void DeleteChatMessage(Guid messageId)
        {
            Execute("DELETE FROM ChatMessages WHERE Id = @p0", messageId);
        }

        /// <summary>
        /// Marks the listed messages that others sent in the conversation as read.
        /// </summary>
        public void SetLocalChatsAsRead(Guid conversationId, Guid currentUserId)
        {
            Execute("UPDATE ChatMessages SET Status = @p3 WHERE " + ListedMessages + " AND ConversationId = @p4 AND SenderId <> @p5",
                UnsentStatuses.Concat(new object[] { (int)MessageStatuses.Read, conversationId, currentUserId }).ToArray());
        }

        /// <summary>
        /// The status updates of servers below 6.0, which name only messages and a status.
        /// </summary>
        public void UpdateChatMessageStatus(List<Guid> messageIds, MessageStatuses status)
        {
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var messageId in messageIds)
                {
                    Execute(cmd, "UPDATE ChatMessages SET Status = @p0 WHERE Id = @p1", (int)status, messageId);
                }
                db.Commit();
            }
        }

        public void StoreChatMessageUpdate(ChatMessageUpdate messageUpdate)
        {
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                WriteMessageUpdate(cmd, messageUpdate);
                db.Commit();
            }
        }

        /// <summary>
        /// Stores the messages and updates of a sync after a reconnect and clears the sync point. The
        /// messages others sent that were unread are stored as read; for each conversation the newest
        /// of them is returned, to be confirmed as read to the server.
        /// </summary>
        public Dictionary<Guid, ChatMessage> StoreSyncedChatMessages(SyncMessagesResponse syncedMessages)
        {
            var currentUserId = AuthenticationMgr.Instance.UserId;
            var unreadMessages = new Dictionary<Guid, ChatMessage>();
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var message in syncedMessages.ChatMessages)
                {
                    if (message.SenderId != currentUserId && message.Status != MessageStatuses.Read)
                    {
                        message.Status = MessageStatuses.Read;
                        if (!unreadMessages.TryGetValue(message.ConversationId, out var newest) || newest.SequenceId < message.SequenceId)
                        {
                            unreadMessages[message.ConversationId] = message;
                        }
                    }
                    WriteMessage(cmd, message);
                }

                foreach (var messageUpdate in syncedMessages.ChatMessageUpdates)
                {
                    WriteMessageUpdate(cmd, messageUpdate);
                }
                WriteSetting(cmd, LastMessageSequenceIdKey, -1);
                db.Commit();
            }
            return unreadMessages;
        }

        public void StoreConversationDetails(ChatConversationDetails chatDetails)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                WriteConversation(cmd, chatDetails.ConversationId, chatDetails.UserIds, chatDetails.IsTemporary);
            }
        }

        /// <summary>
        /// Stores the users of a conversation the server named, as a conversation of this user.
        /// </summary>
        public void StoreGroupDetails(GroupDetailsResponse groupDetails, Guid currentUserId)
        {
            if (groupDetails.ResultCode != EventResults.Success)
            {
                return;
            }

            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                WriteUsers(cmd, groupDetails.Users);
                var userIds = groupDetails.Users.Select(x => x.Id).ToList();
                userIds.Add(currentUserId);
                WriteConversation(cmd, groupDetails.GroupId, userIds, false);
                db.Commit();
            }
        }

        /// <summary>
        /// Null when the conversation is not stored. Users not stored locally come with their id only.
        /// </summary>
        public ChatConversationDetails GetConversationDetails(Guid conversationId, Guid currentUserId)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                GuidList userIds;
                ChatConversationDetails chatDetails;
                using (var reader = Query(cmd, "SELECT UserIds, IsTemporary, StatusTimes FROM Conversations WHERE ConversationId = @p0", conversationId))
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    userIds = ParseUserIds(reader.GetString(0));
                    chatDetails = new ChatConversationDetails(currentUserId)
                    {
                        ConversationId = conversationId,
                        IsTemporary = reader.GetBoolean(1),
                        UsersToStatusTimesDictionary = JsonConvert.DeserializeObject<Dictionary<Guid, UserMessageStatusTimes>>(reader.GetString(2))
                    };
                }

                var users = ReadUsers(cmd, userIds);
                chatDetails.UsersInConversation = userIds.ToDictionary(x => x, x => users.TryGetValue(x, out var user) ? user : new EventUser { Id = x });
                // Each recipient has status times (none yet: 0), which the open conversation moves on as updates come.
                foreach (var recipientId in chatDetails.RecipientUserIds.Where(x => !chatDetails.UsersToStatusTimesDictionary.ContainsKey(x)))
                {
                    chatDetails.UsersToStatusTimesDictionary[recipientId] = new UserMessageStatusTimes();
                }
                return chatDetails;
            }
        }

        /// <summary>
        /// The conversation of exactly these users, one the server knows before a temporary one.
        /// </summary>
        public ChatConversationDetails GetConversationDetails(GuidList userIds, Guid currentUserId)
        {
            var conversationId = GetConversationId(userIds);
            return conversationId == Guid.Empty ? null : GetConversationDetails(conversationId, currentUserId);
        }

        /// <summary>
        /// Guid.Empty when no conversation has exactly these users.
        /// </summary>
        public Guid GetConversationId(GuidList userIds)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return FindConversationId(cmd, userIds);
            }
        }

        public Guid GetConversationId(ChatMessage message)
        {
            return GetConversationId(GetMessageUsers(message));
        }

        public GuidList GetConversationGroup(Guid conversationId)
        {
            return ParseUserIds(Scalar("SELECT UserIds FROM Conversations WHERE ConversationId = @p0", conversationId) as string ?? string.Empty);
        }

        public GuidList GetAllConversationIds()
        {
            var conversationIds = new GuidList();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            using (var reader = Query(cmd, "SELECT ConversationId FROM Conversations"))
            {
                while (reader.Read())
                {
                    conversationIds.Add(Guid.Parse(reader.GetString(0)));
                }
            }
            return conversationIds;
        }

        public GuidList GetAllUsersInConversation()
        {
            var userIds = new GuidList();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            using (var reader = Query(cmd, "SELECT UserIds FROM Conversations"))
            {
                while (reader.Read())
                {
                    userIds.AddRange(ParseUserIds(reader.GetString(0)).Except(userIds));
                }
            }
            return userIds;
        }

        /// <summary>
        /// A Sent update, or an update of single messages, sets their status (and the conversation and
        /// sequence ids the server gives). A bulk Read update moves the reader's read mark in the
        /// conversation instead.
        /// </summary>
        private static void WriteMessageUpdate(SqliteCommand cmd, ChatMessageUpdate messageUpdate)
        {
            if (messageUpdate.UpdateType == MessageStatuses.Read && !messageUpdate.IsSingleMessageUpdate)
            {
                var json = Scalar(cmd, "SELECT StatusTimes FROM Conversations WHERE ConversationId = @p0", messageUpdate.GroupId) as string;
                if (json != null)
                {
                    var statusTimes = JsonConvert.DeserializeObject<Dictionary<Guid, UserMessageStatusTimes>>(json);
                    if (!statusTimes.TryGetValue(messageUpdate.SenderId, out var readerTimes))
                    {
                        statusTimes[messageUpdate.SenderId] = readerTimes = new UserMessageStatusTimes();
                    }
                    readerTimes.LastReadSequenceId = Math.Max(readerTimes.LastReadSequenceId, messageUpdate.SequenceId);
                    Execute(cmd, "UPDATE Conversations SET StatusTimes = @p0 WHERE ConversationId = @p1", JsonConvert.SerializeObject(statusTimes), messageUpdate.GroupId);
                }
                return;
            }

            foreach (var messageId in messageUpdate.MessageIds)
            {
                Execute(cmd, "UPDATE ChatMessages SET Status = @p0, ConversationId = CASE WHEN @p1 = @p2 THEN ConversationId ELSE @p1 END, " +
                    "SequenceId = CASE WHEN @p3 = -1 THEN SequenceId ELSE @p3 END WHERE Id = @p4",
                    (int)messageUpdate.UpdateType, messageUpdate.GroupId, Guid.Empty, messageUpdate.SequenceId, messageId);
            }
        }

        private ChatMessage ReadLatestMessage(Guid conversationId, MessageStatuses status, string contentTypeCondition)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return ReadMessages(cmd, "ConversationId = @p0 AND Status = @p1 AND " + contentTypeCondition + " ORDER BY DateTime DESC LIMIT 1",
                    conversationId, (int)status, (int)MessageContentTypes.ProviderNote).FirstOrDefault();
            }
        }

        private static ChatMessageList ReadMessages(SqliteCommand cmd, string where, params object[] values)
        {
            var messages = new ChatMessageList();
            using (var reader = Query(cmd, MessageColumns + where, values))
            {
                while (reader.Read())
                {
                    // The XML holds the content; the state that changes after storing is in columns.
                    var message = FromXml<ChatMessage>(reader.GetString(0));
                    message.ConversationId = Guid.Parse(reader.GetString(1));
                    message.SequenceId = reader.GetInt64(2);
                    message.Status = (MessageStatuses)reader.GetInt32(3);
                    message.AttachedProviderNoteId = Guid.Parse(reader.GetString(4));
                    messages.Add(message);
                }
            }
            return messages;
        }

        private static void WriteMessage(SqliteCommand cmd, ChatMessage message)
        {
            Execute(cmd, "INSERT OR REPLACE INTO ChatMessages (Id, ConversationId, SequenceId, SenderId, Status, ContentType, AttachedProviderNoteId, DateTime, Xml) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                message.Id, message.ConversationId, message.SequenceId, message.SenderId, (int)message.Status, (int)message.ContentType,
                message.AttachedProviderNoteId, message.DateTime.UtcTicks, ToXml(message));
        }

        /// <summary>
        /// Keeps StatusTimes of an existing conversation.
        /// </summary>
        private static void WriteConversation(SqliteCommand cmd, Guid conversationId, IEnumerable<Guid> userIds, bool isTemporary)
        {
            Execute(cmd, "INSERT INTO Conversations (ConversationId, UserIds, IsTemporary) VALUES (@p0, @p1, @p2) " +
                "ON CONFLICT (ConversationId) DO UPDATE SET UserIds = excluded.UserIds, IsTemporary = excluded.IsTemporary",
                conversationId, ToUserKey(userIds), isTemporary);
        }

        private static Guid FindConversationId(SqliteCommand cmd, IEnumerable<Guid> userIds)
        {
            var conversationId = Scalar(cmd, "SELECT ConversationId FROM Conversations WHERE UserIds = @p0 ORDER BY IsTemporary LIMIT 1", ToUserKey(userIds)) as string;
            return conversationId == null ? Guid.Empty : Guid.Parse(conversationId);
        }

        private static GuidList GetMessageUsers(ChatMessage message)
        {
            var userIds = new GuidList { message.SenderId };
            userIds.AddRange(message.Recipients);
            return userIds;
        }

        /// <summary>
        /// The users of a conversation as one text, the same for the same set of users.
        /// </summary>
        private static string ToUserKey(IEnumerable<Guid> userIds)
        {
            return string.Join(",", userIds.Where(x => x != Guid.Empty).Distinct().OrderBy(x => x).Select(x => x.ToString()));
        }

        private static GuidList ParseUserIds(string userKey)
        {
            var userIds = new GuidList();
            userIds.AddRange(userKey.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse));
            return userIds;
        }
    }
}
