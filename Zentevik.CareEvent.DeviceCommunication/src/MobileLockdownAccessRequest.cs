/*
 * Asks for lockdown access on behalf of a vendor, sending its client version and a public key, and
 * converts the request to and from XML. Unlike the versioned requests, it writes no v attribute,
 * and SessionKey is neither written nor read. FromXml scans every element up to the reader's end,
 * keeping the last value of each known name.
 */
using System.Globalization;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
	public class MobileLockdownAccessRequest : IMobileDeviceRequest
	{
		public string VendorName { get; set; } = string.Empty;
		public string PublicKey { get; set; } = string.Empty;
		public string RequestId { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;

		public MobileLockdownAccessRequest() { }

		/// <summary>
		/// Three string parameters surround the version, so the order request id, vendor, version,
		/// key must be kept.
		/// </summary>
		public MobileLockdownAccessRequest(string requestId, string vendorName, double clientVersion, string publicKey)
		{
			RequestId = requestId;
			VendorName = vendorName;
			ClientVersion = clientVersion;
			PublicKey = publicKey;
		}

		public double ClientVersion { get; set; }


		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteElementString("VendorName", VendorName);
			// "F1" keeps one decimal place, so 2 becomes "2.0" and 1.26 becomes "1.3".
			writer.WriteElementString("ClientVersion", ClientVersion.ToString("F1", CultureInfo.InvariantCulture));
			writer.WriteElementString("PublicKey", PublicKey);
			writer.WriteEndElement();
			return true;
		}

		public static MobileLockdownAccessRequest FromXml(XmlReader reader)
		{
			string requestId = string.Empty;
			string vendorName = string.Empty;
			string publicKey = string.Empty;
			// Stays 0.0 when no ClientVersion element is found.
			double clientVersion = 0.0;

			reader.MoveToContent();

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
						{
							requestId = reader.ReadElementContentAsString();
							break;
						}
					case "VendorName":
						{
							vendorName = reader.ReadElementContentAsString();
							break;
						}
					case "ClientVersion":
						{
							string temp = reader.ReadElementContentAsString();
							// Parsed with the invariant culture to match ToXml; non-numeric text
							// throws FormatException.
							clientVersion = double.Parse(temp, CultureInfo.InvariantCulture);
							break;
						}
					case "PublicKey":
						{
							publicKey = reader.ReadElementContentAsString();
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
			var request = new MobileLockdownAccessRequest(requestId, vendorName, clientVersion, publicKey);

			return request;
		}

		public MobileDeviceRequests Type => MobileDeviceRequests.LockdownAccessRequest;
	}
}
