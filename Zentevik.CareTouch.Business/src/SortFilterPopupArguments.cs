using System.Collections.Generic;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the events filter/sort popup.
    /// </summary>
    public class SortFilterPopupArguments
    {
        /// <summary>
        /// Gets or sets the targeted <see cref="EventDisplayModes"/>.
        /// </summary>
        /// <value>
        ///   <see cref="EventDisplayModes"/>
        /// </value>
        public EventDisplayModes EventDisplayMode { get; set; } = EventDisplayModes.None;

        /// <summary>
        /// Gets or sets the enumeration of sort options.
        /// </summary>
        /// <value>
        /// Allowed <see cref="EventSortType"/>s.
        /// </value>
        public List<EventSortType> SortOptions { get; set; } = new List<EventSortType>();

        /// <summary>
        /// Gets or sets the current sort type.
        /// </summary>
        /// <value>
        /// <see cref="EventSortType"/>.
        /// </value>
        public EventSortType CurrentSort { get; set; } = EventSortType.None;

        /// <summary>
        /// Gets or sets the current filter implementation.
        /// </summary>
        /// <value>
        /// <see cref="EventFilters"/> implementation.
        /// </value>
        public EventFilters CurrentFilters { get; set; }
    }
}
