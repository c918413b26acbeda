/*
 * A serializable map from DeviceSettings keys to string values. The protected constructor passes
 * SerializationInfo to Dictionary so that deserialization can rebuild the entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class DeviceSettingsToValueDictionary : Dictionary<DeviceSettings, String>
	{
		public DeviceSettingsToValueDictionary()
		{
		}

		protected DeviceSettingsToValueDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
