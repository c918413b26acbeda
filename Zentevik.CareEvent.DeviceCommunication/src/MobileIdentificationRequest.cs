/*
 * Asks iX to identify a user by domain and user name within a session, and converts the request to
 * and from XML. ToXml writes RequestId and SessionKey, then nests Domain and UserName inside a
 * User element. FromXml ignores nesting and picks up these four element names wherever they appear
 * until the reader's end. The last occurrence of each name wins, and absent ones stay empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// A mobile identification request</summary>
	[SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
	[Serializable]
	public class MobileIdentificationRequest : IMobileDeviceRequest
	{
		/// <summary>
		/// V1.0
		/// </summary>
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string Domain { get; set; } = string.Empty;
		public string UserName { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;
		public string RequestId { get; set; } = string.Empty;


		/// <summary>
		/// Create default request
		/// </summary>
		public MobileIdentificationRequest() { }

		/// <summary>
		/// All four parameters are strings, so callers and FromXml must keep this order: request
		/// id, session key, domain, user name.
		/// </summary>
		public MobileIdentificationRequest(string requestId, string seseionKey, string domain, string userName)
		{
			RequestId = requestId;
			SessionKey = seseionKey;
			Domain = domain;
			UserName = userName;
		}


		///<inheritdoc cref="IMobileDeviceRequest.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteElementString("SessionKey", SessionKey);
			// FromXml does not check for this wrapper; it reads Domain and UserName at any depth.
			writer.WriteStartElement("User");
			writer.WriteElementString("Domain", Domain);
			writer.WriteElementString("UserName", UserName);
			writer.WriteEndElement();


			writer.WriteEndElement();
			return true;
		}


		public static MobileIdentificationRequest FromXml(XmlReader reader)
		{
			string requestId = string.Empty;
			string sessionKey = string.Empty;
			string domain = string.Empty;
			string userName = string.Empty;

			reader.MoveToContent();

			while (!reader.EOF)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}

				// The root and User elements fall into the default branch, whose Read steps inside
				// them.
				switch (reader.Name)
				{
					case "RequestId":
						{
							// Reads the text and moves past the end tag; an element with child
							// elements makes this throw.
							requestId = reader.ReadElementContentAsString();
							break;
						}
					case "SessionKey":
						{
							sessionKey = reader.ReadElementContentAsString();
							break;
						}
					case "Domain":
						{
							domain = reader.ReadElementContentAsString();
							break;
						}
					case "UserName":
						{
							userName = reader.ReadElementContentAsString();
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
			var request = new MobileIdentificationRequest(requestId, sessionKey, domain, userName);

			return request;
		}

		///<inheritdoc cref="IMobileDeviceRequest.Type"></inheritdoc>
		public MobileDeviceRequests Type => MobileDeviceRequests.IdentifyRequest;
	}
}
