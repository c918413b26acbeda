/*
 * Describes one entry in the event filter list: the filter it applies, a severity image, a check
 * state and a label. The severity starts as Invalid and the label as empty.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    public class EventFilterItemViewModel : ReactiveObject
    {
        [Reactive]
        public EventFilters FilterType
        { get; set; }

        [Reactive]
        public EventSeverities SeverityImage
        { get; set; }

        [Reactive]
        public bool IsChecked
        { get; set; }

        [Reactive]
        public string Label
        { get; set; }

        public EventFilterItemViewModel()
        {
            SeverityImage = EventSeverities.Invalid;
            Label = string.Empty;
        }
    }
}
