/*
 * Holds a tree of institutions, their zones, and the beds in each zone with patient labels, plus a
 * result code, and converts it to and from XML. ToXml walks the tree and nests Bed inside Zone
 * inside Institution. FromXml reads the root attributes, then hands the reader to
 * ParseInstututionList. That method calls ParseEventZone for each Zone, which in turn calls
 * ParseEventLocation for each Bed. Each parse method starts on its element and leaves the reader
 * past that element's end, which lets the loop above it stop at the parent's EndElement. Parsed
 * institutions are appended to InstitutionList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
	public class TopologyResponse : IXmlEventMessage
	{
		public EventMessages Type => EventMessages.TopologyResponse;
		/// <summary>
		/// Always returns an empty string. The id given to the constructor or read in FromXml stays
		/// in _requestId, which only ToXml uses.
		/// </summary>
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

		/// <summary>
		/// Written as "1.2" in the v attribute; FromXml does not check it.
		/// </summary>
		private const double Version = 1.2;
		private string _requestId = string.Empty;
		private EventResult _result = new EventResult();
		private EventInstitutionList _institutionList = new EventInstitutionList();

		/// <summary>
		/// A list of EventInstitution objects
		/// </summary>
		public EventInstitutionList InstitutionList
		{
			get { return _institutionList; }
			set { _institutionList = value; }
		}

		/// <summary>
		/// This is an initialization constructor.
		/// Parameterless constructor is required for serialization.
		/// </summary>
		public TopologyResponse()
		{ }

		public TopologyResponse(string requestId)
		{
			_requestId = requestId;
		}

		static private void WriteInstitutionList(XmlWriter writer, EventInstitutionList institutions)
		{
			foreach (EventInstitution institution in institutions)
			{
				// The parse methods below expect exactly this Institution, Zone, Bed nesting.
				writer.WriteStartElement("Institution");  // institution
				EventXmlParseHelper.WriteAttribute(writer, "Name", institution.Name);
				EventXmlParseHelper.WriteAttribute(writer, "IsAssigned", institution.IsAssigned);

				foreach (EventZone zone in institution.Zones)
				{
					writer.WriteStartElement("Zone");  // zone
					EventXmlParseHelper.WriteAttribute(writer, "Name", zone.Name);
					EventXmlParseHelper.WriteAttribute(writer, "IsAssigned", zone.IsAssigned);

					foreach (EventLocation location in zone.Locations)
					{
						writer.WriteStartElement("Bed");   // bed
						EventXmlParseHelper.WriteAttribute(writer, "Label", location.Label);
						writer.WriteAttributeString("MobileLabel", location.MobileLabel);
						
						// location.Patient is read without a null check, so each location written
						// needs a Patient object.
						EventXmlParseHelper.WriteAttribute(writer, "PatientName", location.Patient.DisplayName);
						EventXmlParseHelper.WriteAttribute(writer, "PatientId", location.Patient.PatientId);
						writer.WriteEndElement();  // bed
					}
					writer.WriteEndElement(); // zone
				}
				writer.WriteEndElement(); // institution
			}
		}

		/// <summary>
		/// Builds a list of EventInstitution objects out of the xml contents.
		/// </summary>
		static private
			EventInstitutionList ParseInstututionList(XmlReader reader)
		{
			EventInstitutionList institutionList = new EventInstitutionList();

			// Every sibling up to the parent's end tag is read as an institution. Only a non-empty
			// one has its name checked, by ReadStartElement.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				EventInstitution institution = new EventInstitution(reader.GetAttribute("Name") ?? string.Empty);
				institution.IsAssigned = EventXmlParseHelper.GetBoolAttribute(reader, "IsAssigned");

				// A self-closing institution has no zones and no end tag, so only the Read below
				// is needed to move past it.
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("Institution");  // start institution
					while (reader.NodeType != XmlNodeType.EndElement)
					{
						if (string.Equals(reader.Name, "Zone", StringComparison.OrdinalIgnoreCase))
						{
							EventZone zone = ParseEventZone(reader);
							institution.Zones.Add(zone);
						}
						else
						{
							reader.Skip();
							// Any non-Zone child is skipped, and the zones that follow it are
							// still read.
							continue;
						}
					}
				}

				institutionList.Add(institution);
				// Moves past the institution's end tag, or past the whole element when it was
				// self-closing.
				reader.Read();    // end institution
			}
			return institutionList;
		}

		/// <summary>
		/// Used by ParseInstutionList, which is defined above.
		/// </summary>
		static private
			EventZone ParseEventZone(XmlReader reader)
		{
			EventZone zone = new EventZone(reader.GetAttribute("Name") ?? string.Empty);
			zone.IsAssigned = EventXmlParseHelper.GetBoolAttribute(reader, "IsAssigned");

			if (!reader.IsEmptyElement)
			{
				reader.ReadStartElement("Zone"); // start zone
				
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (string.Equals(reader.Name, "Bed", StringComparison.OrdinalIgnoreCase))
					{
						EventLocation location = ParseEventLocation(reader);
						zone.Locations.Add(location);
					}
					else
					{
						reader.Skip();
						// Any non-Bed child is skipped, and the bed loop goes on.
						continue;
					}
				}
			}

			// Consumes the end tag of a zone that has beds, or the self-closing zone element
			// itself.
			reader.Read();  // end zone
			return zone;
		}

		/// <summary>
		/// Generates an EventLocation object out of the xml data
		/// </summary>
		static private EventLocation ParseEventLocation(XmlReader reader)
		{
			// The nested Patient initializer sets properties on the Patient object the
			// EventLocation already holds rather than creating a new one, so that object must
			// exist after construction.
			EventLocation eventLocation = new EventLocation(reader.GetAttribute("Label") ?? string.Empty)
			{
				MobileLabel = EventXmlParseHelper.GetStringAttribute(reader, "MobileLabel"),
				Patient =
				{
					DisplayName = reader.GetAttribute("PatientName") ?? string.Empty,
					PatientId = EventXmlParseHelper.GetStringAttribute(reader, "PatientId")
				}
			};
			// Assumes Bed is self-closing. This single Read moves past it, and any child content
			// would be left for the zone loop.
			reader.Read(); // empty element
			return eventLocation;
		}

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("TopologyResponse");
			writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("RequestId", _requestId);
			EventXmlParseHelper.WriteAttribute(writer, "ResultCode", (int) _result.Result);

			WriteInstitutionList(writer, _institutionList);
			writer.WriteEndElement();
		}

		public void FromXml(XmlReader reader)
		{
			// structure - <TopologyResponse><Institution>...</Institution>
			//	<Institution>...</Institution></TopologyResponse> 
			// or <TopologyResponse></TopologyResponse>

			reader.MoveToContent();
			_requestId = reader.GetAttribute("RequestId") ?? string.Empty;
			_result.Result = (EventResults) EventXmlParseHelper.GetIntAttribute(reader, "ResultCode"); 

			// Throws XmlException unless the current element is TopologyResponse. After this call
			// the root's attributes are no longer reachable, which is why they are read above.
			reader.ReadStartElement("TopologyResponse");

            // No data/empty element case: <TopologyResponse Version="1.0" RequestId="10" />
			if (reader.NodeType != XmlNodeType.None)
			{
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (reader.Name == "Institution")
					{
						// One call reads every remaining sibling up to the root's end tag, so the
						// loop ends right after it.
						_institutionList.AddRange(ParseInstututionList(reader));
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
