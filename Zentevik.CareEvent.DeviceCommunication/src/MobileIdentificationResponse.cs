/*
 * Reports the outcome of an identification request, keyed by RequestId, and converts it to and
 * from XML with RequestId followed by a Result element. ToXml writes only ResultCode and an
 * optional Text. ResultSubject read back from such output is therefore an empty string.
 */
using System;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// V1.0 <MobileIdentificationResponse v="1.0">
	///		<RequestId>1</RequestId>
	/// 	<Result ResultCode="0" Text="Logon Success!"/>
	/// </MobileIdentificationResponse>
	/// </summary>
	public class MobileIdentificationResponse : IMobileDeviceResponse
	{
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string RequestId { get; set; } = string.Empty;
		public MobileResult Result { get; set; } = new MobileResult();

		public MobileIdentificationResponse() { }

		public MobileIdentificationResponse(string requestId)
		{
			RequestId = requestId;
		}

		public MobileIdentificationResponse(string requestId, MobileResult result)
		{
			RequestId = requestId;
			Result = result;
		}


		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);

			writer.WriteStartElement("Result");
			// Written as a number, e.g. "0", and parsed back with Int32.Parse, which throws on a
			// missing or non-numeric code.
			writer.WriteAttributeString("ResultCode", ((int)Result.ResultCode).ToString());
			if (!String.IsNullOrEmpty(Result.ResultText))
			{
				writer.WriteAttributeString("Text", Result.ResultText);
			}
			writer.WriteEndElement();


			writer.WriteEndElement();
			return true;
		}


		public static MobileIdentificationResponse FromXml(XmlReader reader)
		{
			reader.MoveToContent();
			reader.ReadStartElement();
			// Demands RequestId as the first child of the root, otherwise XmlException is thrown.
			string requestId = reader.ReadElementString("RequestId");
			// Whitespace after RequestId is passed over, so Result is found in indented XML too.
			reader.MoveToContent();
			var result = new MobileResult();

			// If the next element is not Result, the response gets a default MobileResult.
			if (reader.Name == "Result")
			{
				result.ResultCode = (MobileResultCodes)Int32.Parse(reader.GetAttribute("ResultCode"));
				result.ResultText = reader.GetAttribute("Text");
				// ReadString returns the element's text, or "" for a self-closing Result.
				result.ResultSubject = reader.ReadString();
			}
			var response = new MobileIdentificationResponse(requestId, result);

			return response;
		}

		///<inheritdoc cref="IMobileDeviceResponse.Type"></inheritdoc>
		public MobileDeviceResponses Type => MobileDeviceResponses.IdentifyResponse;
	}
}
