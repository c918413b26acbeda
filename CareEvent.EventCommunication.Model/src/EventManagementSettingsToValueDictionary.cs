/*
 * A serializable map from EventManagementSettings keys to string values. The protected constructor
 * hands SerializationInfo to Dictionary for deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class EventManagementSettingsToValueDictionary : Dictionary<EventManagementSettings, String>
	{
		public EventManagementSettingsToValueDictionary()
		{
		}

		protected EventManagementSettingsToValueDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
