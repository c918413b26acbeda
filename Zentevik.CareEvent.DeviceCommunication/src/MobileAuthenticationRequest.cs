/*
 * Builds and parses the XML of a login request: a request id, a session key and a User element
 * holding domain, user name and password. ToXml writes the password as plain element text inside
 * the XML, and the static FromXml fills the MobileUser created by the property initializer.
 */
using System;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// V1.0 <AuthenticateRequest v="1.0">
	///		<RequestId>1</RequestId>
	///		<SessionKey>...</SessionKey>
	///		<User>
	///			<Domain/>
	///			<UserName>nurse</UserName>
	///			<Password>secret</Password>
	///		</User>
	/// </AuthenticateRequest>
	/// It carries the password, so it is sent encrypted.
	/// </summary>
	public class MobileAuthenticationRequest : IMobileDeviceRequest
	{
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string SessionKey { get; set; } = string.Empty;
		public string RequestId { get; set; } = string.Empty;
		public MobileUser User { get; set; } = new MobileUser();

		public MobileAuthenticationRequest() { }

		/// <summary>
		/// A null user makes ToXml throw NullReferenceException when it reads User.Domain.
		/// </summary>
		public MobileAuthenticationRequest(string requestId, string sessionKey, MobileUser user)
		{
			RequestId = requestId;
			SessionKey = sessionKey;
			User = user;
		}

		///<inheritdoc cref="IMobileDeviceRequest.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			// The constant Version is written, not V.
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteElementString("SessionKey", SessionKey);
			writer.WriteStartElement("User");
			writer.WriteElementString("Domain", User.Domain);
			writer.WriteElementString("UserName", User.UserName);
			writer.WriteElementString("Password", User.Password);
			writer.WriteEndElement();

			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Reads the elements by name at any depth, like MobileIdentificationRequest.FromXml.
		/// </summary>
		public static MobileAuthenticationRequest FromXml(XmlReader reader)
		{
			var request = new MobileAuthenticationRequest();

			reader.MoveToContent();
			while (!reader.EOF)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}

				// Names are matched at any depth, so a Domain, UserName or Password element
				// outside User still fills User, and a repeated element overwrites the earlier
				// value.
				switch (reader.Name)
				{
					case "RequestId":
						request.RequestId = reader.ReadElementContentAsString();
						break;
					case "SessionKey":
						request.SessionKey = reader.ReadElementContentAsString();
						break;
					case "Domain":
						request.User.Domain = reader.ReadElementContentAsString();
						break;
					case "UserName":
						request.User.UserName = reader.ReadElementContentAsString();
						break;
					case "Password":
						request.User.Password = reader.ReadElementContentAsString();
						break;
					default:
						// Stepping into the root and into User reaches the nested credential
						// elements.
						reader.Read();
						break;
				}
			}

			// Fields missing from the XML keep their defaults: empty strings for RequestId and
			// SessionKey, and whatever the new MobileUser holds.
			return request;
		}

		///<inheritdoc cref="IMobileDeviceRequest.Type"></inheritdoc>
		public MobileDeviceRequests Type => MobileDeviceRequests.AuthenticateRequest;
	}
}
