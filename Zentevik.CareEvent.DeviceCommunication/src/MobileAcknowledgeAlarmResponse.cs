/*
 * Carries the reply to an alarm acknowledgement: the request id it answers and one result with a
 * code, optional text and subject. ToXml writes the root element named after Type, then RequestId,
 * then Result; FromXml expects that same order.
 */
using System;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// V1.0 <AcknowledgeAlarmResponse v="1.0">
	///		<RequestId>1</RequestId>
	/// 	<Result ResultCode="0" Text="..."/>
	/// </AcknowledgeAlarmResponse>
	/// Reply to a MobileAcknowledgeAlarmRequest.
	/// </summary>
	public class MobileAcknowledgeAlarmResponse : IMobileDeviceResponse
	{
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string RequestId { get; set; } = string.Empty;
		public MobileResult Result { get; set; } = new MobileResult();

		public MobileAcknowledgeAlarmResponse() { }

		public MobileAcknowledgeAlarmResponse(string requestId, MobileResult result)
		{
			RequestId = requestId;
			Result = result;
		}

		///<inheritdoc cref="IMobileDeviceResponse.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			// "F1" with the invariant culture always writes "1.0", whatever the local decimal
			// separator.
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);

			writer.WriteStartElement("Result");
			writer.WriteAttributeString("ResultCode", ((int)Result.ResultCode).ToString());
			// Text is left out when empty, so FromXml then gets null for ResultText.
			if (!String.IsNullOrEmpty(Result.ResultText))
			{
				writer.WriteAttributeString("Text", Result.ResultText);
			}
			writer.WriteValue(Result.ResultSubject);
			writer.WriteEndElement();

			writer.WriteEndElement();
			return true;
		}

		public static MobileAcknowledgeAlarmResponse FromXml(XmlReader reader)
		{
			reader.MoveToContent();
			// ReadStartElement consumes the root element, so RequestId must be the first child
			// element or ReadElementString throws.
			reader.ReadStartElement();
			string requestId = reader.ReadElementString("RequestId");
			// Whitespace after RequestId is passed over, so Result is found in indented XML too.
			reader.MoveToContent();
			var result = new MobileResult();

			// With no Result element, the default MobileResult is returned.
			if (reader.Name == "Result")
			{
				// A missing ResultCode attribute makes Int32.Parse throw.
				result.ResultCode = (MobileResultCodes)Int32.Parse(reader.GetAttribute("ResultCode"));
				result.ResultText = reader.GetAttribute("Text");
				result.ResultSubject = reader.ReadString();
			}

			return new MobileAcknowledgeAlarmResponse(requestId, result);
		}

		///<inheritdoc cref="IMobileDeviceResponse.Type"></inheritdoc>
		public MobileDeviceResponses Type => MobileDeviceResponses.AcknowledgeAlarmResponse;
	}
}
