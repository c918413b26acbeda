/*
 * Tests for the local SQLite-backed store. Each test builds a CareTouchProvider on a new temp
 * database path inside a using block, so its connection closes when the block ends. The first test
 * reopens the same path to show that events, read state, messages and settings survive a new
 * connection. Purging and settings saving run on Rx schedulers that the test controls:
 * HistoricalScheduler advances virtual time and ImmediateScheduler runs work inline. The last test
 * uses LockedSqliteConnection directly on an in-memory database to check that a failed transaction
 * is rolled back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using CareEvent.EventCommunication.Model;
using Microsoft.Data.Sqlite;
using Xunit;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;

namespace Business.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each call names a separate file
        /// and no test sees another's rows.
        /// </summary>
        private static string NewDatabasePath() => Path.Combine(Path.GetTempPath(), $"caretouch-store-{Guid.NewGuid():N}.db");

        [Fact]
        public void StoreKeepsEventsMessagesAndSettingsAcrossANewConnection()
        {
            // Both providers below use this one path, and the first is disposed before the second
            // opens, so the second block can only read what the first wrote to disk.
            var path = NewDatabasePath();
            var userId = Guid.NewGuid();
            var otherUserId = Guid.NewGuid();
            var eventInfo = new EventInfo { Text = "Bed 4 high heart rate", Location = "Bed 4", Institution = "North", EventTime = DateTimeOffset.Now, SequenceId = 7 };
            var message = new ChatMessage { SenderId = otherUserId, Message = "On my way", Status = MessageStatuses.Read, SequenceId = 8 };
            message.Recipients.Add(userId);

            using (var provider = new CareTouchProvider(path))
            {
                provider.StoreEvent(eventInfo);
                provider.SetRead(eventInfo.EventId);
                // The message is passed by ref because the provider fills in fields such as
                // ConversationId, which the second block reads back from this same variable.
                provider.StoreChatMessage(ref message, userId);
                // Values go in as an enum and a Guid boxed as object; GetAppStringSettings below
                // returns them as strings.
                provider.StoreAppSettings(new System.Collections.Generic.Dictionary<ApplicationSettingType, object>
                {
                    [ApplicationSettingType.UserStatus] = UserStatuses.Busy,
                    [ApplicationSettingType.LogOnUserId] = userId
                });
            }

            using (var provider = new CareTouchProvider(path))
            {
                var storedEvent = provider.GetEvent(eventInfo.EventId);
                Assert.Equal("Bed 4 high heart rate", storedEvent.Text);
                Assert.True(storedEvent.IsRead);
                // The lookup uses lower-case "bed 4" and "north" against stored "Bed 4" and
                // "North", so this assertion also requires a case-insensitive match.
                Assert.Equal(eventInfo.EventId, provider.GetEventsForLocation("bed 4", "north").Single().EventId);

                var storedMessage = provider.GetMessages(message.ConversationId, -1).Single();
                Assert.Equal("On my way", storedMessage.Message);
                Assert.Equal(otherUserId, storedMessage.SenderId);

                // PushToken was never stored, yet it is requested and indexed on the last line: a
                // missing setting comes back as an empty string rather than an absent key.
                var settings = provider.GetAppStringSettings(ApplicationSettingType.UserStatus, ApplicationSettingType.LogOnUserId, ApplicationSettingType.PushToken);
                // LoggedOff is only the fallback argument, so getting Busy proves the stored
                // string parsed back into the enum.
                Assert.Equal(UserStatuses.Busy, settings.TryGetEnum(ApplicationSettingType.UserStatus, UserStatuses.LoggedOff));
                Assert.Equal(userId.ToString(), settings[ApplicationSettingType.LogOnUserId]);
                Assert.Equal(string.Empty, settings[ApplicationSettingType.PushToken]);
            }
        }

        [Fact]
        public void ReadHistoricAndDeletedStatesHoldAndMoveEventsBetweenLists()
        {
            using (var provider = new CareTouchProvider(NewDatabasePath()))
            {
                var first = new EventInfo { Text = "first" };
                var second = new EventInfo { Text = "second" };
                provider.StoreEvents(new EventInfoList { first, second });
                // The handler is attached after StoreEvents, so storing the two events cannot set
                // changedIds; it holds the AffectedItems of the latest change only.
                GuidList changedIds = null;
                provider.DatabaseDataChanged += (sender, args) => changedIds = args.AffectedItems;

                provider.SetRead(first.EventId);
                Assert.Equal(new[] { first.EventId }, changedIds);
                // The server sending the event again does not make it unread.
                provider.StoreEvent(new EventInfo(first.EventId) { Text = "first again" });
                Assert.True(provider.GetEvent(first.EventId).IsRead);
                // The count is 1 because only the second event is unread; the first stayed read
                // after being stored again.
                Assert.Equal(1, provider.GetCurrentUnreadEventsCount());

                provider.SetHistoric(new GuidList { second.EventId });
                Assert.Equal(new[] { first.EventId }, provider.GetCurrentEvents(false).Select(x => x.EventId));
                // History returns 2 here, so it holds the first event too, even though that event
                // is still current.
                Assert.Equal(2, provider.GetHistoryEvents(EventSortType.TimeDescending).Count);

                provider.SetDeleted(new GuidList { second.EventId });
                Assert.Equal(new[] { first.EventId }, provider.GetHistoryEvents(EventSortType.TimeDescending).Select(x => x.EventId));

                // An ended event goes to history only where the server settings auto-remove it.
                var settings = new EventSettingsResponse();
                // The value "1" turns the auto-remove setting on; the following status update
                // depends on it to take the event out of the current and active sets.
                settings.Settings[EventManagementSettings.AutoRemoveHandledConsumedCallCancelled] = "1";
                provider.StoreEventStatusUpdate(new EventStatusUpdate { Action = EventActions.Ended, EventIds = { first.EventId } }, settings);
                var ended = provider.GetEvent(first.EventId);
                Assert.False(ended.IsCurrentEvent);
                Assert.False(ended.IsActiveEvent);
            }
        }

        [Fact]
        public void SequenceIdsRiseAboveStoredOnesAndASyncClearsItsPoint()
        {
            using (var provider = new CareTouchProvider(NewDatabasePath()))
            {
                // On an empty store both the live and the stored sequence points report -1.
                Assert.Equal(-1, provider.GetLastEventSequenceId());
                Assert.Equal(-1, provider.GetStoredLastEventSequenceId());

                provider.StoreEvent(new EventInfo { SequenceId = 40 });
                // After storing sequence 40, each GetNextSequenceId call hands out one above the
                // last: 41, then 42. GetCurrentSequenceId then reports 42 without advancing it.
                Assert.Equal(41, provider.GetNextSequenceId());
                Assert.Equal(42, provider.GetNextSequenceId());
                Assert.Equal(42, provider.GetCurrentSequenceId());

                // Recording 40 as the stored point and enabling sync sets up the state that
                // StoreSyncedEvents is expected to clear.
                provider.StoreLastEventSequenceId(40);
                provider.EnableEventSync(true);
                var ended = new EventInfo { SequenceId = 50, IsEnded = true };
                var active = new EventInfo { SequenceId = 51 };
                // The response holds one ended event (50) and one active event (51). Only the
                // active one comes back, yet the last sequence still rises to 51. The stored point
                // resets to -1 and no sync stays scheduled.
                var synced = provider.StoreSyncedEvents(new SyncEventsResponse { Events = { ended, active } }, true);

                Assert.Equal(new[] { active.EventId }, synced.Select(x => x.EventId));
                Assert.Equal(51, provider.GetLastEventSequenceId());
                Assert.Equal(-1, provider.GetStoredLastEventSequenceId());
                Assert.False(provider.IsEventSyncScheduled());
            }
        }

        [Fact]
        public void AMessageOfAnUnknownConversationCreatesItAndADraftIsNotListed()
        {
            using (var provider = new CareTouchProvider(NewDatabasePath()))
            {
                var userId = Guid.NewGuid();
                var otherUserId = Guid.NewGuid();
                var message = new ChatMessage { SenderId = otherUserId, Status = MessageStatuses.Read, SequenceId = 1 };
                message.Recipients.Add(userId);

                // False is the result for this message from another user, even though it creates a
                // new conversation; the ref argument comes back with its new ConversationId.
                Assert.False(provider.StoreChatMessage(ref message, userId));
                Assert.NotEqual(Guid.Empty, message.ConversationId);
                // The conversation is found again from its member list: the receiving user plus
                // the sender.
                Assert.Equal(message.ConversationId, provider.GetConversationId(new GuidList { userId, otherUserId }));

                var note = new ChatMessage { SenderId = userId, ContentType = MessageContentTypes.ProviderNote };
                note.Recipients.Add(otherUserId);
                // Storing a provider note written by the user returns true and marks it Draft. It
                // is then reachable as the pending note of the conversation but absent from
                // GetMessages, which lists only the received message.
                Assert.True(provider.StoreChatMessage(ref note, userId));

                Assert.Equal(MessageStatuses.Draft, note.Status);
                Assert.Equal(note.Id, provider.GetPendingProviderNoteMessage(message.ConversationId).Id);
                Assert.Equal(new[] { message.Id }, provider.GetMessages(message.ConversationId, -1).Select(x => x.Id));
            }
        }

        [Fact]
        public void PurgeDeletesPhysioSettingsPastTheirRetention()
        {
            using (var provider = new CareTouchProvider(NewDatabasePath()))
            {
                var now = DateTimeOffset.Now;
                // The two settings are 8 and 6 days old, so the assertion bounds the retention to
                // somewhere between those ages.
                provider.StorePatientPhysioSetting(new PatientPhysioDataSettings { PatientId = "old", UpdateTime = now.AddDays(-8) });
                provider.StorePatientPhysioSetting(new PatientPhysioDataSettings { PatientId = "recent", UpdateTime = now.AddDays(-6) });
                // Virtual time starts at the same now, so the purge timer fires only when the test
                // advances the scheduler.
                var scheduler = new HistoricalScheduler(now);

                using (var purgeMgr = new DbPurgeMgr(provider, scheduler))
                {
                    purgeMgr.StartPurging();
                    // One virtual second is enough for a first purge pass. Disposing the manager
                    // at the end of the block stops further passes before the assertion.
                    scheduler.AdvanceBy(TimeSpan.FromSeconds(1));
                }

                Assert.Equal(new[] { "recent" }, provider.GetPatientPhysioSettings().Select(x => x.PatientId));
            }
        }

        [Fact]
        public void FirstPhysioOrderChangeOnAnEmptyStoreIsSaved()
        {
            using (var provider = new CareTouchProvider(NewDatabasePath()))
            {
                // ImmediateScheduler runs the manager's work inline, so the sort order is already
                // written when SetSortOrder returns.
                var settingsMgr = new SettingsMgr(ImmediateScheduler.Instance, provider);
                settingsMgr.SetSortOrder("patient", "bed", new System.Collections.Generic.List<uint> { 2, 1 }, PatientPhysioSettingType.Waves);

                // With no earlier setting for the patient, the new order 2, 1 is saved as is, and
                // only one setting exists afterwards.
                Assert.Equal(new uint[] { 2, 1 }, provider.GetPatientPhysioSettings().Single().OrderedPhysioIds);
            }
        }

        [Fact]
        public void AnExceptionInsideASingleTransactionLeavesNoneOfItsWrites()
        {
            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                // The lock object is handed to the wrapper. The table is created on the raw
                // connection first, so it exists outside the transaction under test.
                var sharedLock = new object();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE Items (Value INTEGER)";
                    cmd.ExecuteNonQuery();
                }

                // The second write fails, so the block is left by its exception without a Commit.
                Assert.Throws<SqliteException>(() =>
                {
                    // The true argument gives the wrapper one transaction around both inserts.
                    // Leaving the using by exception disposes it without a Commit, which discards
                    // the first insert.
                    using (var db = new LockedSqliteConnection(connection, sharedLock, true))
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO Items VALUES (1)";
                        cmd.ExecuteNonQuery();
                        // No table named Missing exists, so this insert throws SqliteException and
                        // the block is left by that exception.
                        cmd.CommandText = "INSERT INTO Missing VALUES (2)";
                        cmd.ExecuteNonQuery();
                    }
                });

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM Items";
                    // COUNT(*) comes back from SQLite as a boxed long, so the expected value is
                    // 0L; a boxed int 0 would not be equal.
                    Assert.Equal(0L, cmd.ExecuteScalar());
                }
            }
        }
    }
}
