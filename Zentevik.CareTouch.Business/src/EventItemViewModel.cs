/*
 * Holds the display state of one row in the event list: its id, preformatted text and color
 * strings, check, read and icon flags, and severity. Most properties send change notifications
 * through [Reactive]. EventId, EventKind and ViewType are plain properties, so changing them after
 * binding does not notify the view.
 */
using CareEvent.EventCommunication.Model;
using System;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace Zentevik.CareTouch.Business
{
	public class EventItemViewModel : ReactiveObject
    {
        public Guid EventId { get; set; }

        [Reactive]
        public bool IsChecked
        { get; set; }

        [Reactive]
        public bool IsCheckBoxVisible
        { get; set; }

        [Reactive]
        public string MainTextString
        { get; set; }

        [Reactive]
        public string DateTimeString
        { get; set; }

        [Reactive]
        public string LocationString
        { get; set; }

        /// <summary>
        /// Colors are kept as strings, and the view interprets them.
        /// </summary>
        [Reactive]
        public string LocationStringColor
        { get; set; }

        [Reactive]
        public string PatientString
        { get; set; }

        [Reactive]
        public string DefaultTextColor
        { get; set; }

        [Reactive]
        public bool IsRead
        { get; set; }

        [Reactive]
        public bool DisplayLocalNotificationIcon
        { get; set; }

        [Reactive]
        public EventSeverities Severity
        { get; set; }

        /// <summary>
        /// Plain property with no change notification, unlike Severity.
        /// </summary>
        public EventKinds EventKind
        { get; set; }

        [Reactive]
        public bool IsBedLabelHidden
        { get; set; }

        public EventListItemType ViewType
        { get; set; }
    }
}
