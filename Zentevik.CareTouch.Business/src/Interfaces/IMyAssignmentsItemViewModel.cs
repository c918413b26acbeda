using System;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// A row of the my assignments list: a bed sector or an assigned unit. Rows sort through
    /// CompareTo.
    /// </summary>
    public interface IMyAssignmentsItemViewModel : IComparable
    {
        MyAssignmentListItemType ItemType { get; }
    }
}
