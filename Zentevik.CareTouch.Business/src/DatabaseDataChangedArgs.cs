/*
 * Event data that tells handlers which database tables changed, the kind of change and,
 * optionally, which item ids were affected.
 */
using System;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public class DatabaseDataChangedArgs : EventArgs
    {
        public DatabaseDataChangedArgs(DatabaseTables updatedTables, DatabaseUpdateTypes updateType, GuidList affectedItems = null)
        {
            UpdatedTables = updatedTables;
            UpdateType = updateType;
            // Null when the caller passed no list, so handlers must check before using it.
            AffectedItems = affectedItems;
        }

        public DatabaseTables UpdatedTables { get; set; }

        public DatabaseUpdateTypes UpdateType { get; set; }

        public GuidList AffectedItems { get; set; }
    }
}
