using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the event details popup.
    /// </summary>
    public class EventDetailsPopupArguments
    {
        public EventInfo EventToDisplay { get; set; }
        /// <summary>
        /// Both action flags default to true. The two flags below default to false.
        /// </summary>
        public bool DisplayActions { get; set; } = true;
        public bool DisplayLiveViewAction { get; set; } = true;
        public bool IsLaunchedFromCurrent { get; set; }
        public bool IsUserSelected { get; set; }
    }
}
