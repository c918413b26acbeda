/*
 * A serializable map from EventPatientIdentifiers to string values. The protected constructor lets
 * Dictionary rebuild its entries on deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class EventPatientIdsToValueDictionary : Dictionary<EventPatientIdentifiers, String>
	{
		public EventPatientIdsToValueDictionary()
		{
		}

		protected EventPatientIdsToValueDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
