/*
 * Keeps events in the SQLite Events table. The full event is stored as XML, and the fields queried
 * or sticky are copied into columns. Reads take Lock(); writes take Lock(true), commit, and only
 * then raise DataChanged with the changed ids. Every change, whether from the server or local,
 * goes through WriteEvent, whose upsert ORs IsRead and IsDeleted with the stored value so those
 * flags never clear. List queries filter in SQL, but they are sorted in memory by
 * EventInfoComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;
using Microsoft.Data.Sqlite;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Events. Historic is the opposite of IsCurrentEvent; read and deleted stay set once set,
    /// even when the server sends the event again.
    /// </summary>
    public partial class CareTouchProvider
    {
        /// <summary>
        /// The column order here must match the reader indexes 0 to 4 in ReadEvents.
        /// </summary>
        private const string EventColumns = "SELECT Xml, IsRead, IsDeleted, IsReviewOnly, IsComplete FROM Events WHERE ";

        // The current and history lists leave out deleted events, lab results and missing data, as
        // EventsViewModel does.
        private const string ListedEvents = "IsDeleted = 0 AND Kind NOT IN (@p0, @p1)";

        /// <summary>
        /// Null when the id is not stored.
        /// </summary>
        public EventInfo GetEvent(Guid eventId)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return ReadEvent(cmd, eventId);
            }
        }

        /// <summary>
        /// Only the id, read and review states are filled in.
        /// </summary>
        public EventInfoList GetEventReadStates()
        {
            // Built from columns alone, without parsing the XML, so the other fields keep their
            // defaults.
            var events = new EventInfoList();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            using (var reader = Query(cmd, "SELECT EventId, IsRead, IsReviewOnly FROM Events"))
            {
                while (reader.Read())
                {
                    events.Add(new EventInfo(Guid.Parse(reader.GetString(0))) { IsRead = reader.GetBoolean(1), IsReviewOnly = reader.GetBoolean(2) });
                }
            }
            return events;
        }

        public EventInfoList GetCurrentEvents(bool sortByIsRead)
        {
            // @p0 and @p1 of ListedEvents are bound in order to LabResults and MissingData.
            // sortByIsRead picks the Unread order; otherwise the list is newest first.
            return ReadEventList(sortByIsRead ? EventSortType.Unread : EventSortType.TimeDescending,
                ListedEvents + " AND IsCurrent = 1", (int)EventKinds.LabResults, (int)EventKinds.MissingData);
        }

        public EventInfoList GetHistoryEvents(EventSortType sortOrder)
        {
            // No IsCurrent condition is added, so this list holds current events as well as past
            // ones.
            return ReadEventList(sortOrder, ListedEvents, (int)EventKinds.LabResults, (int)EventKinds.MissingData);
        }

        public EventInfoList GetLabResultEvents()
        {
            // Lab results regardless of their current state, as long as they are not deleted.
            return ReadEventList(EventSortType.TimeDescending, "IsDeleted = 0 AND Kind = @p0", (int)EventKinds.LabResults);
        }

        public EventInfoList GetEventsForLocation(string location, string institution, EventSortType sortOrder = EventSortType.Unknown)
        {
            // Null location or institution is matched as an empty text, which is how WriteEvent
            // stores nulls. The match ignores case. Lab results are included here, unlike in the
            // current and history lists.
            return ReadEventList(sortOrder, "IsDeleted = 0 AND Kind <> @p0 AND Location = @p1 COLLATE NOCASE AND Institution = @p2 COLLATE NOCASE",
                (int)EventKinds.MissingData, location ?? string.Empty, institution ?? string.Empty);
        }

        public int GetCurrentUnreadEventsCount()
        {
            // Uses the same filter as GetCurrentEvents, but counts in SQL. COUNT comes back as a
            // 64-bit value, hence the Convert.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Events WHERE " + ListedEvents + " AND IsCurrent = 1 AND IsRead = 0",
                (int)EventKinds.LabResults, (int)EventKinds.MissingData));
        }

        public void StoreEvent(EventInfo eventInfo)
        {
            // A one-element batch, so it gets the same transaction and notification as
            // StoreEvents.
            StoreEvents(new[] { eventInfo });
        }

        public void StoreEvents(IEnumerable<EventInfo> events)
        {
            var storedIds = new GuidList();
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var eventInfo in events)
                {
                    WriteEvent(cmd, eventInfo);
                    storedIds.Add(eventInfo.EventId);
                }
                db.Commit();
            }
            // Raised after the commit and outside the lock. Unlike UpdateEvents, it is raised even
            // when no event was given.
            RaiseDataChanged(DatabaseUpdateTypes.Update, storedIds);
        }

        /// <summary>
        /// Stores the events of a sync after a reconnect and clears the sync point. With auto-remove,
        /// ended events go straight to history. Returns the synced events that stay current.
        /// </summary>
        public EventInfoList StoreSyncedEvents(SyncEventsResponse syncedEvents, bool isAutoRemoveEndedEvents)
        {
            var currentEvents = new EventInfoList();
            var storedIds = new GuidList();
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var eventInfo in syncedEvents.Events)
                {
                    // With auto-remove, an ended event is made historic before it is written. It
                    // is therefore stored out of the current list and left out of the result.
                    if (isAutoRemoveEndedEvents && eventInfo.IsEnded)
                    {
                        eventInfo.IsCurrentEvent = false;
                    }
                    WriteEvent(cmd, eventInfo);
                    storedIds.Add(eventInfo.EventId);
                    if (eventInfo.IsCurrentEvent)
                    {
                        currentEvents.Add(eventInfo);
                    }
                }
                // The sync point is cleared in the same transaction as the events, so a failed
                // sync leaves both unchanged.
                WriteSetting(cmd, LastEventSequenceIdKey, -1);
                WriteSetting(cmd, EventSyncKey, false);
                db.Commit();
            }
            RaiseDataChanged(DatabaseUpdateTypes.Update, storedIds);
            return currentEvents;
        }

        public void SetRead(Guid eventId)
        {
            // Because WriteEvent ORs IsRead, a later resend from the server cannot undo this.
            UpdateEvents(new[] { eventId }, eventInfo => eventInfo.IsRead = true);
        }

        public void SetHistoric(Guid eventId, bool isEnded = false)
        {
            SetHistoric(new GuidList { eventId }, isEnded);
        }

        /// <summary>
        /// Takes the events out of the current list; isEnded also ends them, so no action remains.
        /// </summary>
        public void SetHistoric(GuidList eventIds, bool isEnded = false)
        {
            UpdateEvents(eventIds, eventInfo =>
            {
                eventInfo.IsCurrentEvent = false;
                // Without isEnded, only the current flag changes, and the event keeps whatever
                // action state it had.
                if (isEnded)
                {
                    eventInfo.IsActiveEvent = false;
                    eventInfo.IsEnded = true;
                }
            });
        }

        public void SetDeleted(GuidList eventIds)
        {
            // Permanent: WriteEvent ORs IsDeleted, and every listed query excludes deleted events.
            UpdateEvents(eventIds, eventInfo => eventInfo.IsDeleted = true);
        }

        /// <summary>
        /// Applies an action taken on the events by any user, see ApplyAction.
        /// </summary>
        public void StoreEventStatusUpdate(EventStatusUpdate statusUpdate, EventSettingsResponse settings)
        {
            // Takes the settings passed in with the update, whereas StoreEventStatusResponse reads
            // the stored server settings.
            var isAutoRemove = EventMessageHelper.IsAutoRemoveEndedEvents(settings);
            UpdateEvents(statusUpdate.EventIds, eventInfo => ApplyAction(eventInfo, statusUpdate.Action, statusUpdate.SequenceId, isAutoRemove));
        }

        /// <summary>
        /// Applies the action this user took, once the server confirmed it, under the stored server
        /// settings.
        /// </summary>
        public void StoreEventStatusResponse(EventStatusResponse statusResponse)
        {
            var isAutoRemove = EventMessageHelper.IsAutoRemoveEndedEvents(GetServerSettings());
            UpdateEvents(new[] { statusResponse.EventId }, eventInfo => ApplyAction(eventInfo, statusResponse.Action, statusResponse.SequenceId, isAutoRemove));
        }

        /// <summary>
        /// Read marks the event read. Accepted, acknowledged, cancelled, completed and ended events
        /// are handled: no longer active, and historic when the server auto-removes them.
        /// </summary>
        private static void ApplyAction(EventInfo eventInfo, EventActions action, long sequenceId, bool isAutoRemoveEndedEvents)
        {
            // The update sequence only moves forward: stored 40 with an update at 35 stays 40. The
            // action is still applied either way, and for actions not handled below, this is the
            // only change written.
            eventInfo.LastUpdateSequenceId = Math.Max(eventInfo.LastUpdateSequenceId, sequenceId);
            switch (action)
            {
                case EventActions.SetRead:
                    eventInfo.IsRead = true;
                    break;
                case EventActions.Accept:
                case EventActions.Acknowledged:
                case EventActions.Cancelled:
                case EventActions.Completed:
                case EventActions.Ended:
                    eventInfo.IsActiveEvent = false;
                    // |= keeps IsEnded once set; only Ended sets it. For example, Accept on an
                    // event not yet ended leaves it not ended.
                    eventInfo.IsEnded |= action == EventActions.Ended;
                    // With auto-remove the event leaves the current list; without it,
                    // IsCurrentEvent stays as it was and is never turned on here.
                    eventInfo.IsCurrentEvent &= !isAutoRemoveEndedEvents;
                    break;
            }
        }

        /// <summary>
        /// Changes the stored events in one transaction; ids not stored are skipped.
        /// </summary>
        private void UpdateEvents(IEnumerable<Guid> eventIds, Action<EventInfo> change)
        {
            // Each event is read, changed and written back inside one write transaction, so all
            // the ids change together or none do.
            var changedIds = new GuidList();
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var eventId in eventIds)
                {
                    var eventInfo = ReadEvent(cmd, eventId);
                    if (eventInfo != null)
                    {
                        change(eventInfo);
                        WriteEvent(cmd, eventInfo);
                        changedIds.Add(eventId);
                    }
                }
                db.Commit();
            }
            // No notification when none of the ids were stored.
            if (changedIds.Count != 0)
            {
                RaiseDataChanged(DatabaseUpdateTypes.Update, changedIds);
            }
        }

        private EventInfoList ReadEventList(EventSortType sortOrder, string where, params object[] values)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                var events = ReadEvents(cmd, where, values);
                // Sorting happens here rather than in SQL, so the order rules live in
                // EventInfoComparer.
                events.Sort(new EventInfoComparer(sortOrder));
                return events;
            }
        }

        private static EventInfo ReadEvent(SqliteCommand cmd, Guid eventId)
        {
            return ReadEvents(cmd, "EventId = @p0", eventId).FirstOrDefault();
        }

        private static EventInfoList ReadEvents(SqliteCommand cmd, string where, params object[] values)
        {
            var events = new EventInfoList();
            using (var reader = Query(cmd, EventColumns + where, values))
            {
                while (reader.Read())
                {
                    // The XML carries the current, active and ended states; the others are columns.
                    var eventInfo = FromXml<EventInfo>(reader.GetString(0));
                    // These columns override the values in the XML. This is how read and deleted
                    // flags kept by the upsert come back even when newer XML says otherwise.
                    eventInfo.IsRead = reader.GetBoolean(1);
                    eventInfo.IsDeleted = reader.GetBoolean(2);
                    eventInfo.IsReviewOnly = reader.GetBoolean(3);
                    eventInfo.IsComplete = reader.GetBoolean(4);
                    events.Add(eventInfo);
                }
            }
            return events;
        }

        private static void WriteEvent(SqliteCommand cmd, EventInfo eventInfo)
        {
            // An upsert: IsRead and IsDeleted combine with the stored value by OR, and every other
            // column takes the new value. The SequenceId column holds the larger of the event's
            // sequence and its last update sequence; for example, 12 and 20 store 20. Null
            // location and institution are stored as empty text.
            Execute(cmd, "INSERT INTO Events (EventId, Kind, Location, Institution, SequenceId, IsCurrent, IsRead, IsDeleted, IsReviewOnly, IsComplete, Xml) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10) ON CONFLICT (EventId) DO UPDATE SET Kind = excluded.Kind, " +
                "Location = excluded.Location, Institution = excluded.Institution, SequenceId = excluded.SequenceId, IsCurrent = excluded.IsCurrent, " +
                "IsRead = IsRead OR excluded.IsRead, IsDeleted = IsDeleted OR excluded.IsDeleted, IsReviewOnly = excluded.IsReviewOnly, " +
                "IsComplete = excluded.IsComplete, Xml = excluded.Xml",
                eventInfo.EventId, (int)eventInfo.Kind, eventInfo.Location ?? string.Empty, eventInfo.Institution ?? string.Empty,
                Math.Max(eventInfo.SequenceId, eventInfo.LastUpdateSequenceId), eventInfo.IsCurrentEvent, eventInfo.IsRead, eventInfo.IsDeleted,
                eventInfo.IsReviewOnly, eventInfo.IsComplete, ToXml(eventInfo));
        }
    }
}
