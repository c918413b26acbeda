/*
 * Builds and parses the XML of an alarm-acknowledge request. ToXml writes the root, version,
 * request id, session key, bed id and an AlarmIds list, and the static FromXml rebuilds an
 * instance from such XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// V1.0 <AcknowledgeAlarmRequest v="1.0">
	///		<RequestId>1</RequestId>
	///		<SessionKey>...</SessionKey>
	///		<BedId>C7E31C08-574E-4453-9A01-967720DCD001</BedId>
	///		<AlarmIds>
	///			<AlarmId>1397cb9b-8502-4c99-9664-23cc31a3bed4</AlarmId>
	///		</AlarmIds>
	/// </AcknowledgeAlarmRequest>
	/// Acknowledges the listed alarms of one bed.
	/// </summary>
	public class MobileAcknowledgeAlarmRequest : IMobileDeviceRequest
	{
		/// <summary>
		/// V defaults to Version, but ToXml writes the constant Version, so a V set by a caller is
		/// not written.
		/// </summary>
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string SessionKey { get; set; } = string.Empty;
		public string RequestId { get; set; } = string.Empty;
		public string BedId { get; set; } = string.Empty;
		public List<Guid> AlarmIds { get; set; } = new List<Guid>();

		public MobileAcknowledgeAlarmRequest() { }

		public MobileAcknowledgeAlarmRequest(string requestId, string sessionKey, string bedId, List<Guid> alarmIds)
		{
			RequestId = requestId;
			SessionKey = sessionKey;
			BedId = bedId;
			// The list is kept, not copied, so changes the caller makes to it later show up in
			// ToXml.
			AlarmIds = alarmIds;
		}

		///<inheritdoc cref="IMobileDeviceRequest.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteElementString("SessionKey", SessionKey);
			writer.WriteElementString("BedId", BedId);
			writer.WriteStartElement("AlarmIds");
			foreach (Guid alarmId in AlarmIds)
			{
				// Guid.ToString() gives the 36-character hyphenated form, e.g.
				// 1397cb9b-8502-4c99-9664-23cc31a3bed4, which new Guid parses back.
				writer.WriteElementString("AlarmId", alarmId.ToString());
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Reads the elements by name at any depth, like MobileIdentificationRequest.FromXml.
		/// </summary>
		public static MobileAcknowledgeAlarmRequest FromXml(XmlReader reader)
		{
			var request = new MobileAcknowledgeAlarmRequest();

			reader.MoveToContent();
			// The loop runs to the end of the reader, so it consumes everything after the root,
			// not just this element.
			while (!reader.EOF)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}

				switch (reader.Name)
				{
					case "RequestId":
						request.RequestId = reader.ReadElementContentAsString();
						break;
					case "SessionKey":
						request.SessionKey = reader.ReadElementContentAsString();
						break;
					case "BedId":
						request.BedId = reader.ReadElementContentAsString();
						break;
					case "AlarmId":
						// Each AlarmId adds one entry, duplicates included; text that is not a
						// Guid makes new Guid throw FormatException.
						request.AlarmIds.Add(new Guid(reader.ReadElementContentAsString()));
						break;
					default:
						// Reading into the root or into AlarmIds steps into its children, which is
						// how the AlarmId elements nested in AlarmIds are reached.
						reader.Read();
						break;
				}
			}

			return request;
		}

		///<inheritdoc cref="IMobileDeviceRequest.Type"></inheritdoc>
		public MobileDeviceRequests Type => MobileDeviceRequests.AcknowledgeAlarmRequest;
	}
}
