/*
 * Carries the units visible to a user, each mapped to its patients and beds, plus the ids of the
 * beds assigned to that user, and converts this to and from XML. ToXml writes one Unit element per
 * map entry and one Bed element per patient, deriving each IsAssigned flag from AssignedBeds.
 * FromXml rebuilds the map and refills AssignedBeds from those flags. The reader walks nodes one
 * Read at a time in a fixed order: RequestId first, then Unit and Bed nodes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// Sample XML:
	///
	/// <MobileGetMyBedsResponse v="3.3">
	///		<RequestId>1</RequestId>
	///		<Units>
	///			<Unit Name="Acute Care" Id="7C2A65B8-0746-40A2-9436-ACE04CC7E6DA">
	///				<Bed Id="C7E31C08-574E-4453-9A01-967720DCD001" Label="460-001" MobileBedLabel="Train 1" PatientId="10145" DisplayName="" IsAssigned="1"/>
	///				<Bed Id="CB0CA809-EC9A-4397-BBE9-50FDA61FD6BC" Label="460-002" MobileBedLabel="Train 2" PatientId="10146" DisplayName="" IsAssigned="0"/>
	///				<Bed Id="EA901F7F-9A60-470A-9AED-27BB5A20B80D" Label="460-003" MobileBedLabel="Train 3" PatientId="10147" DisplayName="" IsAssigned="1"/>
	///			</Unit>
	///		</Units>
	///	</MobileGetMyBedsResponse>
	/// </summary>
	public class MobileGetMyBedsResponse : IMobileDeviceResponse
	{
		public double V { get; set; } = Version;
		public Dictionary<MobileUnit, MobilePatientList> UnitToPatients { get; set; } = new Dictionary<MobileUnit, MobilePatientList>();
		/// <summary>
		/// Holds bed ids that are matched against MobileBed.Id with List.Contains, so each lookup
		/// scans the whole list.
		/// </summary>
		public List<string> AssignedBeds { get; set; } = new List<string>();
		public const double Version = 3.3;
		public string RequestId { get; set; } = string.Empty;
		public MobileGetMyBedsResponse() { }

		public MobileGetMyBedsResponse(string requestId)
		{
			RequestId = requestId;
		}


		///<inheritdoc cref="IMobileDeviceResponse.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			writer.WriteStartElement(Type.ToString());
			writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RequestId", RequestId);
			writer.WriteStartElement("Units");

			foreach (KeyValuePair<MobileUnit, MobilePatientList> item in UnitToPatients)
			{
				writer.WriteStartElement("Unit");
				writer.WriteAttributeString("Name", item.Key.Name);
				writer.WriteAttributeString("Id", item.Key.Id.ToString());
				writer.WriteAttributeString("InstitutionName", item.Key.InstitutionName);
				writer.WriteAttributeString("InstitutionId", item.Key.InstitutionId.ToString());

				foreach (MobilePatient patient in item.Value)
				{
					writer.WriteStartElement("Bed");
					writer.WriteAttributeString("Id", patient.Bed.Id.ToString());
					writer.WriteAttributeString("Label", patient.Bed.Label);
					writer.WriteAttributeString("MobileBedLabel", patient.Bed.MobileBedLabel);
					writer.WriteAttributeString("PatientId", patient.Info.Id);
					writer.WriteAttributeString("DisplayName", patient.Info.DisplayName);
					writer.WriteAttributeString("PrimaryId", patient.Info.PrimaryId);
					// A bed is flagged when its id is in AssignedBeds; Convert.ToUInt16 turns true
					// into "1" and false into "0".
					bool isAssigned = AssignedBeds.Contains(patient.Bed.Id);
					writer.WriteAttributeString("IsAssigned", Convert.ToUInt16(isAssigned).ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement(); // end main element

			return true;
		}


		public static MobileGetMyBedsResponse FromXml(XmlReader reader)
		{
			reader.MoveToContent();
			reader.ReadStartElement();
			// ReadElementString skips leading whitespace and demands RequestId as the first child
			// of the root. It throws if another element comes first.
			string requestId = reader.ReadElementString("RequestId");
			var ret = new MobileGetMyBedsResponse(requestId);

			// Each Read steps one node. After RequestId, the first Read passes the node that
			// follows it, which in compact output is the Units start tag. The loop ends at the
			// first end tag or at any node not named Unit.
			while (reader.Read())
			{
				if ((reader.NodeType == XmlNodeType.EndElement) || (reader.Name != "Unit"))
					break;

				string name = reader.GetAttribute("Name");
				// Guid.Parse throws on a missing or malformed Id.
				Guid id = Guid.Parse(reader.GetAttribute("Id"));

				// until we have a createa new version check for institution name and institution ID
				string institutionName = reader.GetAttribute("InstitutionName") ?? string.Empty;
				// The institution attributes are optional here; an absent InstitutionId leaves the
				// unit's default id.
				string institutionId = reader.GetAttribute("InstitutionId") ?? string.Empty;

				var unit = new MobileUnit { Id = id, Name = name, InstitutionName = institutionName };
				if (!string.IsNullOrEmpty(institutionId))
				{
					unit.InstitutionId = Guid.Parse(institutionId);
				}

				var patientList = new MobilePatientList();
				// A self-closing Unit has no Bed children, so it is stored with an empty patient
				// list.
				if (!reader.IsEmptyElement)
				{
					while (reader.Read())
					{
						if ((reader.NodeType == XmlNodeType.EndElement) || (reader.Name != "Bed"))
							break;

						var patient = new MobilePatient();
						patient.Bed = new MobileBed();
						patient.Bed.Id = reader.GetAttribute("Id");
						patient.Bed.Label = reader.GetAttribute("Label");
						patient.Bed.MobileBedLabel = reader.GetAttribute("MobileBedLabel") ?? string.Empty;
						patient.Info = new MobilePatientInfo();
						patient.Info.Id = reader.GetAttribute("PatientId");
						patient.Info.DisplayName = reader.GetAttribute("DisplayName");
						patient.Info.PrimaryId = reader.GetAttribute("PrimaryId");
						// Any value other than "0" counts as assigned. If the attribute is
						// missing, GetAttribute returns null and Equals throws.
						bool IsBedAssigned = !(reader.GetAttribute("IsAssigned").Equals("0"));

						// Add bed to the patient list
						patientList.Add(patient);

						// If the assigned list doesn't contain the current bed, add it
						if (IsBedAssigned && !(ret.AssignedBeds.Contains(patient.Bed.Id)))
						{
							// The Contains check stores a bed id only once, even if it appears
							// under several units.
							ret.AssignedBeds.Add(patient.Bed.Id);
						}
					}
				}
				// Add throws if a key equal to this unit, by MobileUnit's own equality, is already
				// present.
				ret.UnitToPatients.Add(unit, patientList);
			}
			return ret;
		}

		///<inheritdoc cref="IMobileDeviceResponse.Type"></inheritdoc>
		public MobileDeviceResponses Type => MobileDeviceResponses.GetMyBedsResponse;
	}
}
