/*
 * Represents a request for the beds assigned to a user and converts it to and from XML with
 * RequestId and SessionKey child elements. FromXml scans every element, at any depth, up to the
 * end of the reader. It keeps the last RequestId and SessionKey it meets and leaves either one
 * empty when it is absent.
 */
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// Gets the beds that are assigned to user
	/// Sample XML:
	/// <MobileGetMyBedsRequest v="1.0">
	///		<SessionKey>SESSION_KEY</SessionKey>
	/// </MobileGetMyBedsRequest>
	/// </summary>
	public class MobileGetMyBedsRequest : IMobileDeviceRequest
	{
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string RequestId { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;

		public MobileGetMyBedsRequest() { }

		public MobileGetMyBedsRequest(string requestId, string sessionKey)
		{
			RequestId = requestId;
			SessionKey = sessionKey;
		}


		///<inheritdoc cref="IMobileDeviceRequest.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			// "F1" with the invariant culture writes the constant as "1.0" on any machine.
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteElementString("SessionKey", SessionKey);
			writer.WriteEndElement();
			return true;
		}


		public static MobileGetMyBedsRequest FromXml(XmlReader reader)
		{
			string requestId = string.Empty;
			string sessionKey = string.Empty;


			reader.MoveToContent();

			while (!reader.EOF)
			{
				// Text, whitespace and end tags are stepped over one node at a time.
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}

				switch (reader.Name)
				{
					case "RequestId":
						{
							// ReadElementContentAsString leaves the reader after the end tag, so
							// this branch needs no extra Read. It throws if the element has child
							// elements.
							requestId = reader.ReadElementContentAsString();
							break;
						}
					case "SessionKey":
						{
							sessionKey = reader.ReadElementContentAsString();
							break;
						}
					default:
						{
							// move on if we got an unknown element
							reader.Read();
							break;
						}
				}
			}
			var request = new MobileGetMyBedsRequest(requestId, sessionKey);

			return request;
		}

		///<inheritdoc cref="IMobileDeviceRequest.Type"></inheritdoc>
		public MobileDeviceRequests Type => MobileDeviceRequests.GetMyBedsRequest;
	}
}
