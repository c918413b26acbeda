/*
 * Keeps three in-memory lists of missed notifications (chat conversations, vitals events and
 * labs), each guarded by its own lock object, and reports every change to a derived class through
 * the abstract UpdateDisplayed methods. Incoming chat messages and events are turned into
 * notification items by the two private GetNotificationItem overloads and then appended to the
 * matching list under its lock. Each display call receives the full current list plus only the
 * items that are new. Clearing removes either a whole list or the entries matching one id, and the
 * display method is called for a single id only when something was actually removed. Dispose
 * clears all three lists.
 */
using System;
using System.Collections.Generic;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Derived classes supply the display and filtering logic; this base class owns the lists and
    /// decides when the display methods are called.
    /// </summary>
    public abstract class BaseLocalNotificationManager : IDisposable, IComponentResolvable
    {
        /// <summary>
        /// In the methods below, each list is changed only while its matching lock is held, and
        /// display methods receive a new list built from it rather than the list itself.
        /// </summary>
        protected List<MissedChatNotification> MissedTextMessageConversations { get; set; } = new List<MissedChatNotification>();
        protected List<MissedEventNotification> MissedEventNotifications { get; set; } = new List<MissedEventNotification>();
        protected List<MissedEventNotification> MissedLabNotifications { get; set; } = new List<MissedEventNotification>();
        /// <summary>
        /// Each list has its own lock, so chat, event and lab updates never wait on one another;
        /// the default branch of ClearLocalNotification takes them one at a time, never nested.
        /// </summary>
        protected object MissedTextMessageConversationsLock { get; } = new object();
        protected object MissedEventsNotificationLock { get; } = new object();
        protected object MissedLabsNotificationLock { get; } = new object();

        /// <summary>
        /// Used here only to read the conversation currently on screen, so that messages for it
        /// raise no notification.
        /// </summary>
        protected ApplicationState AppState => ApplicationState.Instance;
        /// <summary>
        /// The first argument is the full current list, which is empty after a full clear. The
        /// second argument holds only the items just added, and it is empty when the call comes
        /// from a removal.
        /// </summary>
        public abstract void UpdateDisplayedChatNotifications(List<MissedChatNotification> allMissedNotifications, List<MissedChatNotification> newNotifications);
        public abstract void UpdateDisplayedEventNotifications(List<MissedEventNotification> missedNotifications, List<MissedEventNotification> newNotifications);
        public abstract void UpdateDisplayedLabNotifications(List<MissedEventNotification> allMissedNotifications, List<MissedEventNotification> newNotifications);
        public abstract void DisplayEvent(EventInfo eventInfo);
        /// <summary>
        /// Passed by ref, so an override may replace the list instead of only removing items from
        /// it.
        /// </summary>
        public abstract void FilterSyncedEvents(ref EventInfoList newSyncedEvents);
        public abstract void FilterSyncedChatMessages(ref ChatMessageList newSyncedMessages);

        private MissedChatNotification GetNotificationItem(ChatMessage chatMessage)
        {
            var notificationItem = new MissedChatNotification
            {
                ConversationId = chatMessage.ConversationId,
                Time = chatMessage.DateTime.ToUnixTimeMilliseconds(),
                Sender = chatMessage.SenderName,
                NumberOfPeople = chatMessage.Recipients.Count + 1
            };

            // A conversation with more than two people is treated as a group and gets the default
            // group name; one-to-one chats leave GroupName unset.
            if (notificationItem.NumberOfPeople > 2)
            {
                notificationItem.GroupName = AppResx.TextMessageDefaultGroupName;
            }

            notificationItem.Message = chatMessage.Message;

            // A provider note with no text would otherwise show an empty body, so it gets
            // placeholder text instead.
            if (string.IsNullOrEmpty(chatMessage.Message) && chatMessage.ContentType == MessageContentTypes.ProviderNote)
            {
                notificationItem.Message = AppResx.ProviderNoteNewNotificationText;
            }

            return notificationItem;
        }

        private MissedEventNotification GetNotificationItem(EventInfo eventInfo)
        {
            var notificationItem = new MissedEventNotification
            {
                EventId = eventInfo.EventId,
                Time = eventInfo.EventTime.ToUnixTimeMilliseconds(),
                Kind = eventInfo.Kind,
                Severity = eventInfo.Severity
            };

            // The kind decides where the title comes from. Transmission failures use the event
            // text with a fixed warning as the content. Personal messages use the patient name.
            // All other kinds use the location.
            if (eventInfo.Kind == EventKinds.DataTransmissionFailure)
            {
                notificationItem.Title = eventInfo.Text;
                notificationItem.Content = AppResx.MissingDataWarning;
            }
            else if (eventInfo.Kind == EventKinds.PersonalMessage)
            {
                notificationItem.Title = eventInfo.PatientDisplayName;
                notificationItem.Content = EventDataFormatter.GetEventHeaderString(eventInfo);
            }
            else
            {
                // If the patient name is empty, the title is just the location. Otherwise it is
                // "location: name", for example location "3B" with name "X" gives "3B: X".
                notificationItem.Title = string.IsNullOrEmpty(eventInfo.PatientDisplayName) ? eventInfo.Location : $"{eventInfo.Location}: {eventInfo.PatientDisplayName}";
                notificationItem.Content = EventDataFormatter.GetEventHeaderString(eventInfo);
            }

            return notificationItem;
        }

        #region IDisposable Support

        /// <summary>
        /// Clears the lists whatever the value of disposing; the clear still goes through the
        /// display methods, so a derived override that releases display resources should call this
        /// first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ClearAllNotifications();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// The default id, Guid.Empty, means clear the whole list for the given type. Any other id
        /// removes only the matching entries.
        /// </summary>
        public void ClearLocalNotification(LocalNotificationTypes notificationType, Guid specificItemId = default(Guid))
        {
            switch (notificationType)
            {
                case LocalNotificationTypes.Chat:
                    lock (MissedTextMessageConversationsLock)
                    {
                        if (specificItemId == Guid.Empty)
                        {
                            MissedTextMessageConversations.Clear();
                            // Sends empty lists so that the derived class removes everything it
                            // shows for chat.
                            UpdateDisplayedChatNotifications(new List<MissedChatNotification>(), new List<MissedChatNotification>());
                        }
                        else
                        {
                            // The display update is skipped when the id is not found, so a stale
                            // or repeated clear causes no refresh.
                            if (MissedTextMessageConversations.RemoveAll(x => x.ConversationId == specificItemId) > 0)
                            {
                                // Passes a copy so the derived class does not hold the list that
                                // later calls change under the lock.
                                UpdateDisplayedChatNotifications(new List<MissedChatNotification>(MissedTextMessageConversations), new List<MissedChatNotification>());
                            }
                        }
                    }
                    break;
                case LocalNotificationTypes.Labs:
                    lock (MissedLabsNotificationLock)
                    {
                        if (specificItemId == Guid.Empty)
                        {
                            MissedLabNotifications.Clear();
                            UpdateDisplayedLabNotifications(new List<MissedEventNotification>(), new List<MissedEventNotification>());
                        }
                        else
                        {
                            if (MissedLabNotifications.RemoveAll(x => x.EventId == specificItemId) > 0)
                            {
                                UpdateDisplayedLabNotifications(new List<MissedEventNotification>(MissedLabNotifications), new List<MissedEventNotification>());
                            }
                        }
                    }
                    break;
                case LocalNotificationTypes.VitalsEvents:
                    lock (MissedEventsNotificationLock)
                    {
                        if (specificItemId == Guid.Empty)
                        {
                            MissedEventNotifications.Clear();
                            UpdateDisplayedEventNotifications(new List<MissedEventNotification>(), new List<MissedEventNotification>());
                        }
                        else
                        {
                            if (MissedEventNotifications.RemoveAll(x => x.EventId == specificItemId) > 0)
                            {
                                UpdateDisplayedEventNotifications(new List<MissedEventNotification>(MissedEventNotifications), new List<MissedEventNotification>());
                            }
                        }
                    }
                    break;
                // For any other notification type, an id is searched in all three lists, each
                // under its own lock in turn, and only the lists that change are redisplayed.
                // Without an id this branch does nothing.
                default:
                    if (specificItemId != Guid.Empty)
                    {
                        lock (MissedEventsNotificationLock)
                        {
                            if (MissedEventNotifications.RemoveAll(x => x.EventId == specificItemId) > 0)
                            {
                                UpdateDisplayedEventNotifications(new List<MissedEventNotification>(MissedEventNotifications), new List<MissedEventNotification>());
                            }
                        }

                        lock (MissedLabsNotificationLock)
                        {
                            if (MissedLabNotifications.RemoveAll(x => x.EventId == specificItemId) > 0)
                            {
                                UpdateDisplayedLabNotifications(new List<MissedEventNotification>(MissedLabNotifications), new List<MissedEventNotification>());
                            }
                        }

                        lock (MissedTextMessageConversationsLock)
                        {
                            if (MissedTextMessageConversations.RemoveAll(x => x.ConversationId == specificItemId) > 0)
                            {
                                UpdateDisplayedChatNotifications(new List<MissedChatNotification>(MissedTextMessageConversations), new List<MissedChatNotification>());
                            }
                        }
                    }
                    break;
            }
        }

        public void CreateChatMessageNotification(ChatMessage chatMessage)
        {
            // No notification is raised for a message in the conversation the user is already
            // viewing.
            if (AppState.CurrentlyDisplayedConversationId != chatMessage.ConversationId)
            {
                var allMissedConversations = new List<MissedChatNotification>();
                // The item is built before taking the lock, which keeps the locked section short.
                var chatNotification = GetNotificationItem(chatMessage);

                lock (MissedTextMessageConversationsLock)
                {
                    MissedTextMessageConversations.Add(chatNotification);
                    allMissedConversations.AddRange(MissedTextMessageConversations);
                }

                // The display call happens after the lock is released, working on the snapshot
                // taken inside it. The sync and event paths instead call while the lock is held.
                UpdateDisplayedChatNotifications(allMissedConversations, new List<MissedChatNotification> {chatNotification});
            }
        }

        public void UpdateDisplayedChatNotificationsFromSync(global::CareEvent.EventCommunication.Model.SyncMessagesResponse chatSync)
        {
            var newConversations = chatSync.ChatMessages;

            // The derived filter runs first and may swap newConversations for another list.
            FilterSyncedChatMessages(ref newConversations);

            var allMissedConversations = new List<MissedChatNotification>();
            var newMissedNotifications = new List<MissedChatNotification>();

            var curConversationId = AppState.CurrentlyDisplayedConversationId;

            lock (MissedTextMessageConversationsLock)
            {
                // Each message adds its own entry, so three synced messages in one conversation
                // add three entries; entries are not merged per conversation.
                foreach (var chatMessage in newConversations)
                {
                    if (curConversationId != chatMessage.ConversationId)
                    {
                        var chatNotification = GetNotificationItem(chatMessage);
                        MissedTextMessageConversations.Add(chatNotification);
                        newMissedNotifications.Add(chatNotification);
                    }
                }
                allMissedConversations.AddRange(MissedTextMessageConversations);

                // No display call is made when every message was filtered out or belonged to the
                // open conversation.
                if (newMissedNotifications.Count > 0)
                {
                    UpdateDisplayedChatNotifications(allMissedConversations, newMissedNotifications);
                }
            }
        }

        public void CreateEventLocalNotification(EventInfo eventInfo)
        {
            var allMissedEvents = new List<MissedEventNotification>();
            var eventNotification = GetNotificationItem(eventInfo);

            lock (MissedEventsNotificationLock)
            {
                // An earlier entry with the same EventId is dropped so that an updated event
                // replaces it rather than being listed twice; the new entry moves to the end.
                MissedEventNotifications.RemoveAll(x => x.EventId == eventInfo.EventId);
                MissedEventNotifications.Add(eventNotification);
                allMissedEvents.AddRange(MissedEventNotifications);

                // Called while the lock is held, so an override must not call back into methods
                // that take this lock from another thread and wait on it.
                UpdateDisplayedEventNotifications(allMissedEvents, new List<MissedEventNotification> {eventNotification});
            }
        }

        public void CreateLabLocalNotification(EventInfo eventInfo)
        {
            var allMissedLabs = new List<MissedEventNotification>();
            var labNotification = GetNotificationItem(eventInfo);

            lock (MissedLabsNotificationLock)
            {
                // As for events, a repeated lab EventId replaces the earlier entry instead of
                // adding a second one.
                MissedLabNotifications.RemoveAll(x => x.EventId == eventInfo.EventId);
                MissedLabNotifications.Add(labNotification);
                allMissedLabs.AddRange(MissedLabNotifications);

                UpdateDisplayedLabNotifications(allMissedLabs, new List<MissedEventNotification> { labNotification });
            }
        }

        /// <summary>
        /// Each call resets its list and sends an empty update even when that list is already
        /// empty.
        /// </summary>
        public virtual void ClearAllNotifications()
        {
            ClearLocalNotification(LocalNotificationTypes.Chat);
            ClearLocalNotification(LocalNotificationTypes.Labs);
            ClearLocalNotification(LocalNotificationTypes.VitalsEvents);
        }
    }
}
