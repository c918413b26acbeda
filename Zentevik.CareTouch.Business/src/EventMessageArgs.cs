/*
 * Passes one event message to handlers; its public setter lets any handler replace it.
 */
using System;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    public class EventMessageArgs : EventArgs
    {
        public EventMessageArgs(IEventMessage message)
        {
            this.Message = message;
        }
        public IEventMessage Message { get; set; }
    }
}
