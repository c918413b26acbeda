using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the text messages view.
    /// </summary>
    public class TextMessagesScreenArguments
    {
        public EventInfo AttachedEvent { get; set; }
        /// <summary>
        /// When not set, this is the enum member with value 0, and AttachedEvent is null.
        /// </summary>
        public MessagesDisplayTab DisplayTab { get; set; }
    }
}
