/*
 * Returns the server's answer to a lockdown access request (its version, a result and a challenge
 * string) and converts it to and from XML. FromXml reads the children strictly in the order ToXml
 * writes them: RequestId, ServerVersion, Result, Challenge. It throws when a required element is
 * out of place.
 */
using System;
using System.Globalization;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	[Serializable]
	public class MobileLockdownAccessResponse : IMobileDeviceResponse
	{
		public string Challenge { get; set; } = string.Empty;
		public string RequestId { get; set; } = string.Empty;

		public MobileLockdownAccessResponse() { }

		public MobileLockdownAccessResponse(string requestId, double serverVersion, MobileResult result, string challenge)
		{
			RequestId = requestId;
			ServerVersion = serverVersion;
			Result = result;
			Challenge = challenge;
		}


		public double ServerVersion { get; set; }


		/// <summary>
		/// There is no initializer. ToXml dereferences Result, so it must be set first, as the
		/// four-argument constructor does.
		/// </summary>
		public MobileResult Result { get; set; }


		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteElementString("ServerVersion", ServerVersion.ToString("F1", CultureInfo.InvariantCulture));
			writer.WriteStartElement("Result");
			writer.WriteAttributeString("ResultCode", ((int)Result.ResultCode).ToString());
			if (!String.IsNullOrEmpty(Result.ResultText))
			{
				writer.WriteAttributeString("Text", Result.ResultText);
			}
			writer.WriteEndElement();
			writer.WriteElementString("Challenge", Challenge);
			writer.WriteEndElement();
			return true;
		}


		public static MobileLockdownAccessResponse FromXml(XmlReader reader)
		{
			reader.MoveToContent();
			reader.ReadStartElement();

			string requestId = reader.ReadElementString("RequestId");
			string serverVersionStr = reader.ReadElementString("ServerVersion");
			// An invariant parse that matches ToXml's "F1" output, e.g. "1.0" gives 1.0.
			double serverVersion = Double.Parse(serverVersionStr, CultureInfo.InvariantCulture);
			var result = new MobileResult();
			if (reader.Name == "Result")
			{
				result.ResultCode = (MobileResultCodes)Int32.Parse(reader.GetAttribute("ResultCode"));
				result.ResultText = reader.GetAttribute("Text");
				// Reads Result's text and moves past its end tag so that Challenge is next; a
				// Result holding child elements throws.
				result.ResultSubject = reader.ReadElementString();
			}
			// Throws XmlException if the next element is not Challenge.
			string challenge = reader.ReadElementString("Challenge");
			var response = new MobileLockdownAccessResponse(requestId, serverVersion, result, challenge);

			return response;
		}

		public MobileDeviceResponses Type => MobileDeviceResponses.LockdownAccessResponse;
	}
}
