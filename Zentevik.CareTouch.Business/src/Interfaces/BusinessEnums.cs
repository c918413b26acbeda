using System;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// State icon of a patient monitor alert; the Android layer names the same icons after their
    /// drawables.
    /// </summary>
    public enum AlertStateIconType
    {
        None = 0,

        Acknowledged = 1,
        EventManagement_Icon = Acknowledged,

        AlarmsOff = 2,
        EventManagement_Push = AlarmsOff,

        AlarmsPaused = 3,
        EventManagement_Play = AlarmsPaused,

        AudioPaused = 4,
        EventManagement_Speaker = AudioPaused,

        AudioOff = 5,
        EventManagement_Volume = AudioOff
    }

    /// <summary>
    /// Row kind of the events list; the list adapter uses the values as view types.
    /// </summary>
    public enum EventListItemType
    {
        Unknown = 0,

        EventViewType = 1,
        Event = EventViewType,

        MissingDataEventViewType = 2,
        DateHeader = MissingDataEventViewType
    }

    public enum MyAssignmentListItemType
    {
        BedSector,
        UnitAssignment
    }

    public enum AssignmentItemViewType
    {
        Unit,
        Bed,
        DelegationWarning
    }

    public enum PatientPhysioSettingType
    {
        Unknown = 0,
        Waves = 1
    }

    /// <summary>
    /// Text placement in a box; with neither horizontal (or vertical) flag the text is centred.
    /// </summary>
    [Flags]
    public enum SkiaAlignments
    {
        Center = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8
    }

    /// <summary>
    /// Tab the messages screen opens on; 0, when nothing is set, keeps the screen's own first tab.
    /// </summary>
    public enum MessagesDisplayTab
    {
        Chats = 1
    }
}
