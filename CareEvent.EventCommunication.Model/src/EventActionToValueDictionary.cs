/*
 * A serializable map from EventActions to strings. The protected constructor lets Dictionary
 * restore its entries during deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class EventActionToValueDictionary : Dictionary<EventActions, String>
	{
		public EventActionToValueDictionary()
		{
		}

		protected EventActionToValueDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
