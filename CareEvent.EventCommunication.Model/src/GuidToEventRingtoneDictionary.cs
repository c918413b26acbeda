/*
 * A serializable map from Guid keys to EventRingtone values. The protected constructor passes
 * SerializationInfo to Dictionary so deserialization can restore it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class GuidToEventRingtoneDictionary : Dictionary<Guid, EventRingtone>
	{
		public GuidToEventRingtoneDictionary()
		{
		}

		protected GuidToEventRingtoneDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
