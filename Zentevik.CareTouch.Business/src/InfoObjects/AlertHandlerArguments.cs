using System;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// Title, message and up to three buttons of an alert dialog.
    /// </summary>
    public class AlertHandlerArguments
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string PositiveButtonText { get; set; }

        public Action PositiveButtonAction { get; set; }

        public string NegativeButtonText { get; set; }

        public Action NegativeButtonAction { get; set; }

        public string NeutralButtonText { get; set; }

        public Action NeutralButtonAction { get; set; }
    }
}
