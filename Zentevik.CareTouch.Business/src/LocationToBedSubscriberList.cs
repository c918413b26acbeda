/*
 * Holds ordered pairs linking event locations to single-bed subscriber handles.
 */
using CareEvent.EventCommunication.Model;
using System;
using System.Collections.Generic;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Unlike a dictionary, this list allows the same location more than once.
    /// </summary>
    [Serializable]
    public class LocationToBedSubscriberList : List<KeyValuePair<EventLocation, SingleBedSubscriberHandle>>
    {
    }
}
