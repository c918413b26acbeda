using System.Collections.Generic;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Orders events in an events list by the chosen <see cref="EventSortType"/>; the newest event comes first among
    /// equals, and the event id settles the rest, so two different events never compare as equal.
    /// </summary>
    public class EventInfoComparer : IComparer<EventInfo>
    {
        public EventSortType SortOrder { get; set; }

        public EventInfoComparer(EventSortType sortOrder = EventSortType.TimeDescending)
        {
            SortOrder = sortOrder;
        }

        public int Compare(EventInfo x, EventInfo y)
        {
            int result = 0;
            switch (SortOrder)
            {
                case EventSortType.TimeAscending:
                    result = x.EventTime.CompareTo(y.EventTime);
                    break;
                case EventSortType.Severity:
                    result = GetSeverityRank(y.Severity).CompareTo(GetSeverityRank(x.Severity));
                    break;
                case EventSortType.Unread:
                    result = x.IsRead.CompareTo(y.IsRead);
                    break;
                case EventSortType.Priority:
                    result = y.Priority.CompareTo(x.Priority);
                    break;
                case EventSortType.UnreadPriority:
                    result = x.IsRead.CompareTo(y.IsRead);
                    if (result == 0)
                    {
                        result = y.Priority.CompareTo(x.Priority);
                    }
                    break;
            }

            if (result == 0)
            {
                result = y.EventTime.CompareTo(x.EventTime);
            }

            return result != 0 ? result : x.EventId.CompareTo(y.EventId);
        }

        /// <summary>
        /// Red before yellow before cyan, then everything else.
        /// </summary>
        private static int GetSeverityRank(EventSeverities severity)
        {
            switch (severity)
            {
                case EventSeverities.Critical: return 4;
                case EventSeverities.Red: return 3;
                case EventSeverities.Yellow: return 2;
                case EventSeverities.Cyan: return 1;
                default: return 0;
            }
        }
    }
}
