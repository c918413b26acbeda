namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// States of the main screen's navigation drawer, as the screens under it hear of them.
    /// </summary>
    public enum NavigationDrawerState
    {
        Closed = 0,

        /// <summary>
        /// The user has started to pull the drawer open.
        /// </summary>
        Opening = 1,

        Opened = 2,
        DrawerOpened = Opened
    }

    /// <summary>
    /// Why the foreground service is started, sent as the int extra
    /// "EventCommunicationService.ServiceRequestKey".
    /// </summary>
    public enum ServiceStatuses
    {
        DeviceRestarted = 1,

        /// <summary>
        /// A single sign-on user change is to be processed on the current connection.
        /// </summary>
        ProcessSSO = 2
    }

    /// <summary>
    /// The status icons the navigation drawer shows for the signed-in user.
    /// </summary>
    public enum UserStatusIconTypes
    {
        Offline = 0,
        Online = 1,
        Busy = 2,
        Away = 3
    }
}
