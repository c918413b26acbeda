/*
 * Represents one sort option in the event list: its sort type, check state and label. It starts as
 * Invalid with an empty label, and the owner assigns ChangeSortCommand.
 */
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace Zentevik.CareTouch.Business
{
    public class EventSortItemViewModel : ReactiveObject
    {		
		[Reactive]
        public EventSortType SortType
        { get; set; }

        [Reactive]
        public bool IsChecked
        { get; set; }

        [Reactive]
        public string Label
        { get; set; }

        public ReactiveCommand<EventSortType, Unit> ChangeSortCommand { get; set; }

        public EventSortItemViewModel()
        {
            SortType = EventSortType.Invalid;
            Label = string.Empty;
        }
    }
}
