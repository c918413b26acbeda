/*
 * Carries an error result from iX and converts it to and from XML. The root holds a single Result
 * element with a numeric code, an optional Text attribute and the subject as element text. The v
 * attribute always comes from the Version constant rather than V, and RequestId is neither written
 * nor read.
 */
using System;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// The response from iX that there was an error processing a request.
	/// V1.0
	/// <MobileErrorResponse v="1.0">
	///		<Result ResultCode="4089" Text="Wrong version">Error</Result>
	/// </MobileErrorResponse>
	/// </summary>
	public class MobileErrorResponse : IMobileDeviceResponse
	{
		public double V { get; set; } = Version;
		public MobileResult Result { get; } = new MobileResult();
		public const double Version = 1.0;
		public string RequestId { get; set; } = String.Empty;


		public MobileErrorResponse() { }

		public MobileErrorResponse(MobileResult result)
		{
			Result = result;
		}


		///<inheritdoc cref="IMobileDeviceResponse.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteStartElement("Result");
			// The enum is written as its number, e.g. "4089", which FromXml parses back with
			// Int32.Parse.
			writer.WriteAttributeString("ResultCode", ((int)Result.ResultCode).ToString());
			if (!String.IsNullOrEmpty(Result.ResultText))
			{
				writer.WriteAttributeString("Text", Result.ResultText);
			}
			writer.WriteValue(Result.ResultSubject);
			writer.WriteEndElement();

			writer.WriteEndElement();
			return true;
		}


		public static MobileErrorResponse FromXml(XmlReader reader)
		{
			reader.MoveToContent();
			// Consumes the root start tag, whatever its name. Result is then read only if it is
			// the very next node; otherwise a default MobileResult is returned.
			reader.ReadStartElement();

			var result = new MobileResult();

			if (reader.Name == "Result")
			{
				result.ResultCode = (MobileResultCodes)Int32.Parse(reader.GetAttribute("ResultCode"));
				// An absent Text attribute gives null here, matching ToXml's omission of empty
				// text.
				result.ResultText = reader.GetAttribute("Text");
				result.ResultSubject = reader.ReadString();
			}
			var response = new MobileErrorResponse(result);

			return response;
		}

		///<inheritdoc cref="IMobileDeviceResponse.Type"></inheritdoc>
		public MobileDeviceResponses Type => MobileDeviceResponses.ErrorResponse;
	}
}
