using System;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the events list view.
    /// </summary>
    public class EventsListViewArguments
    {
        /// <summary>
        /// Gets or sets the events display mode.
        /// </summary>
        /// <value>
        /// The display mode.
        /// </value>
        public EventDisplayModes DisplayMode { get; set; } = EventDisplayModes.None;

        /// <summary>
        /// Gets or sets the bed info.
        /// </summary>
        /// <value>
        /// The bed information.
        /// </value>
        public BedSubscriptionInfo BedInfo { get; set; } = new BedSubscriptionInfo();

        /// <summary>
        /// Gets or sets the patient identifier.
        /// </summary>
        /// <value>
        /// The patient identifier.
        /// </value>
        public String PatientId { get; set; } = String.Empty;


        /// <summary>
        /// Gets or sets the event id which should be highlighted in events list view(eg from one-tap).
        /// </summary>
        /// <value>
        /// The selected event id.
        /// </value>
        public Guid EventToDisplay { get; set; } = Guid.Empty;
    }
}
