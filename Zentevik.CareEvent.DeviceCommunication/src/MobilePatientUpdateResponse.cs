/*
 * Carries one patient's bed, demographic data and equipment status and converts it to and from
 * nested XML. FromXml is a strict sequential reader: each ReadStartElement or ReadElementString
 * demands the named element next and throws XmlException otherwise. Only MobileBedLabel,
 * TransportLocation and Battery may be absent. Numeric fields are parsed into short and cast to
 * enums, and both sides use one date pattern. FromXml assigns into the Bed, Info and Equipment of
 * a newly constructed MobilePatient, so it depends on that constructor creating them.
 */
using System;
using System.Globalization;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// <MobilePatientUpdateResponse v="2.1">
	///		<Patient>
	///			<Bed>
	///				<Id>437c4965-b688-40ce-97f2-b54ed9eb3f24</Id>
	///				<Label>CV 10</Label>
	///				<MobileBedLabel/>
	///				<BedStatus>
	///					<Value>1</Value>
	///					<DisplayValue>Bed is monitored</DisplayValue>
	///				</BedStatus>
	///			</Bed>
	///			<PatientInfo>
	///				<Id>4429</Id>
	///				<DisplayName/>
	///				<Alias/>
	///				<FirstName/>
	///				<LastName/>
	///				<MiddleName/>
	///				<PrimaryId>10145</PrimaryId>
	///				<AlternateId/>
	///				<EncounterId/>
	///				<LifetimeId/>
	///				<DateOfBirth>9999-12-31T23:59:59.9999999-08:00</DateOfBirth>
	///				<Gender>0</Gender>
	///				<Height>0</Height>
	///				<HeightUnit>0</HeightUnit>
	///				<Weight>0</Weight>
	///				<WeightUnit>0</WeightUnit>
	///				<PressureUnit>0</PressureUnit>
	///				<AdmitState>0</AdmitState>
	///				<ConflictState>0</ConflictState>
	///				<PacedState>3</PacedState>
	///				<Category>0</Category>
	///				<ResuscitationStatus>0</ResuscitationStatus>
	///			</PatientInfo>
	///			<Equipment>
	///				<EquipmentStatus>
	///						<Value>1</Value>
	///						<DisplayValue>Connected</DisplayValue>
	///					</EquipmentStatus>
	///				<MonitorState>
	///					 <Value>1</Value>
	///					 <DisplayValue>Monitoring</DisplayValue>
	///				</MonitorState>
	///				<SignalSource>Live</SignalSource>
	///				<Battery>67</Battery>
	///			</Equipment>
	///		</Patient>
	///</MobilePatientUpdateResponse>
	/// </summary>
	public class MobilePatientUpdateResponse : IMobileDeviceResponse
	{
		/// <summary>
		/// Written as "2.1" in the v attribute; FromXml neither reads nor checks it.
		/// </summary>
		public const double Version = 2.1;
		public double V { get; set; } = Version;
		public string RequestId { get; set; } = string.Empty;

		public MobilePatientUpdateResponse() { }

		public MobilePatientUpdateResponse(MobilePatient patient)
		{
			Patient = patient;
		}

		public static MobilePatientUpdateResponse FromXml(XmlReader reader)
		{
			var mobilePatient = new MobilePatient();
			reader.MoveToContent();
			// Consumes the root start tag without checking its name.
			reader.ReadStartElement();
			// These named reads skip whitespace first, so indented input such as the sample
			// parses.
			reader.ReadStartElement("Patient");
			reader.ReadStartElement("Bed");
			mobilePatient.Bed.Id = reader.ReadElementString("Id");
			mobilePatient.Bed.Label = reader.ReadElementString("Label");
			// MobileBedLabel is optional. MoveToContent skips whitespace before the name check.
			// When the element is absent, the bed keeps whatever value the new MobileBed had, and
			// reading goes on to BedStatus.
			if (reader.MoveToContent() == XmlNodeType.Element && String.Equals(reader.Name, "MobileBedLabel", StringComparison.OrdinalIgnoreCase))
			{
				mobilePatient.Bed.MobileBedLabel = reader.ReadElementString("MobileBedLabel");
			}

			// read the BedStatus node
			reader.ReadStartElement("BedStatus");
			// short.Parse is followed by a cast. The cast does not validate, so an undefined
			// number is stored as is. Text that is not an integer, or that exceeds 32767, throws.
			mobilePatient.Bed.Status.Value = (MobileBedStates)short.Parse(reader.ReadElementString("Value"));
			mobilePatient.Bed.Status.DisplayValue = reader.ReadElementString("DisplayValue");
			// Closes BedStatus; the next call closes Bed.
			reader.ReadEndElement();

			reader.ReadEndElement();
			reader.ReadStartElement("PatientInfo");

			// Each identifier element must be present even if it is empty, in which case it yields
			// an empty string.
			mobilePatient.Info.Id = reader.ReadElementString("Id");
			mobilePatient.Info.DisplayName = reader.ReadElementString("DisplayName");
			mobilePatient.Info.Alias = reader.ReadElementString("Alias");
			mobilePatient.Info.FirstName = reader.ReadElementString("FirstName");
			mobilePatient.Info.LastName = reader.ReadElementString("LastName");
			mobilePatient.Info.MiddleName = reader.ReadElementString("MiddleName");
			mobilePatient.Info.PrimaryId = reader.ReadElementString("PrimaryId");
			mobilePatient.Info.AlternateId = reader.ReadElementString("AlternateId");
			mobilePatient.Info.EncounterId = reader.ReadElementString("EncounterId");
			mobilePatient.Info.LifetimeId = reader.ReadElementString("LifetimeId");

			// Create DateOfBirth object from a string of the format: 1960-01-01T23:00:00.0000000-08:00
			string dateOfBirthStr = reader.ReadElementString("DateOfBirth");
			// ParseExact requires the offset. With default styles, the value is shifted into the
			// machine's local time zone and its Kind is Local.
			mobilePatient.Info.DateOfBirth = DateTime.ParseExact(dateOfBirthStr, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", System.Globalization.CultureInfo.InvariantCulture);
			mobilePatient.Info.Gender = (MobilePatientGenders)short.Parse(reader.ReadElementString("Gender"));
			// Parsed with the invariant culture, so "70.5" is read as 70.5 on any machine; the
			// unit arrives in a separate element.
			mobilePatient.Info.Height = float.Parse(reader.ReadElementString("Height"), System.Globalization.CultureInfo.InvariantCulture);
			mobilePatient.Info.HeightUnit = (MobileHeightUnits)short.Parse(reader.ReadElementString("HeightUnit"));
			mobilePatient.Info.Weight = float.Parse(reader.ReadElementString("Weight"), System.Globalization.CultureInfo.InvariantCulture);
			mobilePatient.Info.WeightUnit = (MobileWeightUnits)short.Parse(reader.ReadElementString("WeightUnit"));
			mobilePatient.Info.PressureUnit = (MobilePressureUnits)short.Parse(reader.ReadElementString("PressureUnit"));
			mobilePatient.Info.AdmitState = (MobileAdmitStates)short.Parse(reader.ReadElementString("AdmitState"));
			mobilePatient.Info.ConflictState = (MobileConflictStates)short.Parse(reader.ReadElementString("ConflictState"));
			mobilePatient.Info.PacedState = (MobilePacedState)short.Parse(reader.ReadElementString("PacedState"));
			mobilePatient.Info.Category = (MobilePatientCategories)short.Parse(reader.ReadElementString("Category"));
			mobilePatient.Info.ResuscitationStatus = (MobileResuscitationStatusValues)short.Parse(reader.ReadElementString("ResuscitationStatus"));
			// TransportLocation is optional and is checked the same way as MobileBedLabel, right
			// after ResuscitationStatus.
			if (reader.MoveToContent() == XmlNodeType.Element && String.Equals(reader.Name, "TransportLocation", StringComparison.OrdinalIgnoreCase))
			{
				mobilePatient.Info.TransportLocation = reader.ReadElementString("TransportLocation");
			}

			// Closes PatientInfo; any unread element left before its end tag makes this throw.
			reader.ReadEndElement();

			reader.ReadStartElement("Equipment");

			// read the Equipment->EquipmentStatus node
			reader.ReadStartElement("EquipmentStatus");
			mobilePatient.Equipment.Status.Value = (MobileEquipmentStates)short.Parse(reader.ReadElementString("Value"));
			mobilePatient.Equipment.Status.DisplayValue = reader.ReadElementString("DisplayValue");
			reader.ReadEndElement();
			// read the Equipment->MonitorState node
			reader.ReadStartElement("MonitorState");
			mobilePatient.Equipment.MonitorState.Value = (MobileMonitoringStates)short.Parse(reader.ReadElementString("Value"));
			mobilePatient.Equipment.MonitorState.DisplayValue = reader.ReadElementString("DisplayValue");
			reader.ReadEndElement();
			// SignalSource is required and must follow MonitorState.
			mobilePatient.Equipment.SignalSource = reader.ReadElementString("SignalSource");
			if (reader.MoveToContent() == XmlNodeType.Element && string.Equals(reader.Name, "Battery", StringComparison.OrdinalIgnoreCase))
			{
				// Optional; "67" is stored as 67, and when the element is absent BatteryLevel
				// keeps its prior value.
				mobilePatient.Equipment.BatteryLevel = short.Parse(reader.ReadElementString("Battery"));
			}


			// Closes Equipment only; the Patient and root end tags remain unread.
			reader.ReadEndElement();

			var ret = new MobilePatientUpdateResponse(mobilePatient);
			return ret;
		}

		/// <summary>
		/// Writes the elements in the order FromXml reads them.
		/// </summary>
		public bool ToXml(XmlWriter writer)
		{
			// The root element name comes from the Type enum's name.
			writer.WriteStartElement(Type.ToString());
			writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
			writer.WriteStartElement("Patient");

			writer.WriteStartElement("Bed");
			writer.WriteElementString("Id", Patient.Bed.Id);
			writer.WriteElementString("Label", Patient.Bed.Label);
			// Always written, even when empty, although FromXml treats it as optional.
			writer.WriteElementString("MobileBedLabel", Patient.Bed.MobileBedLabel);
			writer.WriteStartElement("BedStatus");
			// Enums are written as their short number, the form FromXml parses back.
			writer.WriteElementString("Value", ((short)Patient.Bed.Status.Value).ToString());
			writer.WriteElementString("DisplayValue", Patient.Bed.Status.DisplayValue);
			writer.WriteEndElement();
			writer.WriteEndElement();

			MobilePatientInfo info = Patient.Info;
			writer.WriteStartElement("PatientInfo");
			writer.WriteElementString("Id", info.Id);
			writer.WriteElementString("DisplayName", info.DisplayName);
			writer.WriteElementString("Alias", info.Alias);
			writer.WriteElementString("FirstName", info.FirstName);
			writer.WriteElementString("LastName", info.LastName);
			writer.WriteElementString("MiddleName", info.MiddleName);
			writer.WriteElementString("PrimaryId", info.PrimaryId);
			writer.WriteElementString("AlternateId", info.AlternateId);
			writer.WriteElementString("EncounterId", info.EncounterId);
			writer.WriteElementString("LifetimeId", info.LifetimeId);
			// Uses the pattern FromXml parses. The F specifiers drop trailing zero fraction
			// digits, so a whole second is written without a decimal part.
			writer.WriteElementString("DateOfBirth", info.DateOfBirth.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture));
			writer.WriteElementString("Gender", ((short)info.Gender).ToString());
			// The invariant culture keeps a period as the decimal separator, matching FromXml's
			// invariant parse.
			writer.WriteElementString("Height", info.Height.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("HeightUnit", ((short)info.HeightUnit).ToString());
			writer.WriteElementString("Weight", info.Weight.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("WeightUnit", ((short)info.WeightUnit).ToString());
			writer.WriteElementString("PressureUnit", ((short)info.PressureUnit).ToString());
			writer.WriteElementString("AdmitState", ((short)info.AdmitState).ToString());
			writer.WriteElementString("ConflictState", ((short)info.ConflictState).ToString());
			writer.WriteElementString("PacedState", ((short)info.PacedState).ToString());
			writer.WriteElementString("Category", ((short)info.Category).ToString());
			writer.WriteElementString("ResuscitationStatus", ((short)info.ResuscitationStatus).ToString());
			// Written every time, although reading it is optional.
			writer.WriteElementString("TransportLocation", info.TransportLocation);
			writer.WriteEndElement();

			writer.WriteStartElement("Equipment");
			writer.WriteStartElement("EquipmentStatus");
			writer.WriteElementString("Value", ((short)Patient.Equipment.Status.Value).ToString());
			writer.WriteElementString("DisplayValue", Patient.Equipment.Status.DisplayValue);
			writer.WriteEndElement();
			writer.WriteStartElement("MonitorState");
			writer.WriteElementString("Value", ((short)Patient.Equipment.MonitorState.Value).ToString());
			writer.WriteElementString("DisplayValue", Patient.Equipment.MonitorState.DisplayValue);
			writer.WriteEndElement();
			writer.WriteElementString("SignalSource", Patient.Equipment.SignalSource);
			// Always written, so FromXml on this output always sets BatteryLevel.
			writer.WriteElementString("Battery", Patient.Equipment.BatteryLevel.ToString());
			writer.WriteEndElement();

			// Closes Patient and then the root element.
			writer.WriteEndElement();
			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Null after the parameterless constructor; ToXml dereferences it, so it must be set
		/// first.
		/// </summary>
		public MobilePatient Patient { get; set; }


		///<inheritdoc cref="IMobileDeviceResponse.Type"></inheritdoc>
		public MobileDeviceResponses Type => MobileDeviceResponses.PatientUpdateResponse;
	}
}
