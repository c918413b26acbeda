using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
	/// <summary>
	/// Response giving the institution layout for a unit; parsing of the layout is done by the
	/// shared helper.
	/// </summary>
	public class UnitInfoResponse : IXmlEventMessage
	{
		public EventMessages Type
		{
			get { return EventMessages.UnitInfoResponse; }
		}
		public string RequestId => string.Empty;

		public EventResult Result
		{
			get { return _result; }
			set { _result = value; }
		}
		public string SessionKey
		{
			get { return string.Empty; }
			set { }
		}
		public bool IsEncrypted => true;
		public  EventInstitutionList Institutions
		{
			get { return _institutions; }
			set { _institutions = value; }
		}

		/// <summary>
		/// This is an initialization constructor.
		/// Parameterless constructor is required for serialization.
		/// </summary>
		public UnitInfoResponse()
		{ }

		public UnitInfoResponse(string requestId)
		{
			_requestId = requestId;
		}

		private const double Version = 1.0;
		private string _requestId = string.Empty;
		private EventResult _result = new EventResult();
		private EventInstitutionList _institutions = new EventInstitutionList();

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("UnitInfoResponse");
			writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("RequestId", _requestId);
			// ResultCode is always written, even when the result is 0.
			writer.WriteAttributeString("ResultCode", ((int)_result.Result).ToString());

			EventXmlParseHelper.WriteInstitution(writer, _institutions);
			writer.WriteEndElement();
		}

		public void FromXml(XmlReader reader)
		{
			/*
				structure - <UnitInfoResponse Version="R.r" RequestId="nnnn" ResultCode="n">
				<Institution Name="">
				<Zone Name="" IsAssigned="False" >
					<Bed Label="" PatientName="" PatientId="" /> 
					<Bed Label="" PatientName="" PatientId="" /> 
				</Zone> 
				<Zone Name="" IsAssigned="False" >
					<Bed Label="" PatientName="" PatientId="" />
				</Zone> 
				</Institution>
				</UnitInfoResponse> 
			or <UnitInfoResponse></UnitInfoResponse>
			*/

			reader.MoveToContent();
			_requestId = reader.GetAttribute("RequestId")?? string.Empty;

			String temp = reader.GetAttribute("ResultCode") ?? string.Empty;
			int resultCode;
			// A missing or non-numeric ResultCode leaves resultCode at 0, and the return value is
			// ignored.
			Int32.TryParse(temp, out resultCode);
			_result.Result = (EventResults)resultCode;

			reader.ReadStartElement("UnitInfoResponse");
			if (reader.NodeType != XmlNodeType.None)  // Going to end element equates to an empty element
			{
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (reader.Name == "Institution")
					{
						_institutions.AddRange(EventXmlParseHelper.ParseInstitutions(reader));
					}
					else
					{
						reader.Skip();
					}
				}
				reader.ReadEndElement();
			}
		}
	}
}
