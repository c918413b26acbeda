/*
 * Event data carrying a DialogDismissStatuses value and a text that defaults to an empty string;
 * both stay settable.
 */
using System;

namespace Zentevik.Platform.Android
{
    public class DismissedStatusEventArgs : EventArgs
    {
        public DismissedStatusEventArgs(DialogDismissStatuses status, string dismissText = "")
        {
            Status = status;
            DismissText = dismissText;
        }

        public DialogDismissStatuses Status { get; set; }

        public string DismissText { get; set; }
    }
}
