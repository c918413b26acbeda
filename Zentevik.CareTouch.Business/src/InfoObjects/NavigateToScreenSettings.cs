using System;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// Which screen the main activity opens, and the item to show on it, when started from a
    /// notification.
    /// </summary>
    public class NavigateToScreenSettings
    {
        public ApplicationScreens Screen { get; set; }

        public Guid SpecificItemToDisplay { get; set; }

        public bool IsSelectedByUser { get; set; }

        public bool DismissKeygaurd { get; set; }
    }
}
