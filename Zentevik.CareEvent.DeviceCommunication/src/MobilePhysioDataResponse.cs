/*
 * Converts a snapshot of physiological data to XML and rebuilds one from XML for the mobile device
 * protocol. ToXml writes a root element named after the response type, then the header fields,
 * then four container sections whose items are copied from each item's cached XML text. FromXml
 * reads the header fields in a fixed order. It then walks every later element in document order
 * and, by element name, hands it to one of the private Read helpers, each of which parses a fixed
 * sequence of child elements. Nesting is rebuilt from parse state rather than from the XML tree:
 * each child is attached to the most recently read parent of the matching kind. Wave segment
 * samples arrive as hex text and become 16-bit values through ToByteArray.
 */
using System;
using System.Xml;
using CareEvent.EventCommunication.Model;
using System.Drawing;
using Zentevik.iX.MobilePhysioData;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// MobilePhysioDataResponse defines an implementation for a response to a MobilePhysioData Request.
    /// </summary>
    public class MobilePhysioDataResponse:IMobileDeviceResponse
    {
        /// <summary>
        /// The mobile protocol Version used.
        /// </summary>
        public double V { get; set; } = Version;
        /// <summary>
        /// Version of the messages 
        /// </summary>
        public const double Version = 3.2;
        /// <summary>
        /// Request id for the message under process
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Leaves PhysioData null, so PhysioData must be assigned before ToXml is called, because
        /// ToXml reads it without a check.
        /// </summary>
        public MobilePhysioDataResponse()
        {
        }

        /// <summary>
        /// FromXml uses this to wrap the parsed snapshot; RequestId stays empty and V keeps its
        /// default.
        /// </summary>
        public MobilePhysioDataResponse(MobilePhysioData physioData)
        {
            PhysioData = physioData;
        }

        /// <summary>
        /// Converts the object to xml.
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public bool ToXml(XmlWriter writer)
        {
            // The root element's name is the enum member name of Type, which is fixed as
            // PhysioDataResponse; FromXml's unnamed ReadStartElement accepts any root name, so it
            // reads this back.
            writer.WriteStartElement(Type.ToString());
            // Writes the Version constant, not the V property, so a V set by a caller does not
            // reach the output; F1 with the invariant culture turns 3.2 into "3.2" whatever the
            // thread's decimal separator is.
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // The braces below are only a visual block; the matching end element for PhysioData is
            // written after them.
            writer.WriteStartElement("PhysioData"); 
            {
                writer.WriteElementString("BedId", PhysioData.BedId);
                writer.WriteElementString("PatientId", PhysioData.PatientId);
                // The F digits drop trailing zeros, so half a second at a +01:00 offset is written
                // as ...T10:15:30.5+01:00, and a whole second drops the dot entirely; the Read
                // helpers parse with the same exact pattern.
                writer.WriteElementString("Time", PhysioData.Time.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture));
                // ulong formatting has no group separators, so FromXml's ulong.Parse reads this
                // back.
                writer.WriteElementString("Sequence", PhysioData.Sequence.ToString());

                // The four containers are written even when a list is empty, in the order Alerts,
                // Numerics, Enumerations, Waves; FromXml ignores container names and keys only on
                // item names.
                writer.WriteStartElement("Alerts");
                foreach (var alert in PhysioData.Alerts)
                {
                    // GetCachedXml is passed the writer's settings and returns the item's XML
                    // text; a new XmlReader parses that text and WriteNode copies it node by node
                    // into this writer, with defattr true so default attributes are copied too.
                    // Text that is not well-formed makes the reader throw.
                    using (XmlReader xmlAlertReader = XmlReader.Create(new StringReader(alert.GetCachedXml(writer.Settings))))
                        writer.WriteNode(xmlAlertReader, true);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Numerics");
                foreach (var numeric in PhysioData.Numerics)
                {
                    // Same copy pattern as the alerts; the variable name is reused from that loop
                    // but here holds a numeric's XML.
                    using (XmlReader xmlAlertReader = XmlReader.Create(new StringReader(numeric.GetCachedXml(writer.Settings))))
                        writer.WriteNode(xmlAlertReader, true);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Enumerations");
                foreach (var enumeration in PhysioData.Enumerations)
                {
                    using (XmlReader xmlEnumerationReader = XmlReader.Create(new StringReader(enumeration.GetCachedXml(writer.Settings))))
                        writer.WriteNode(xmlEnumerationReader, true);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Waves");
                foreach (var wave in PhysioData.Waves)
                {
                    using (XmlReader xmlWavesReader = XmlReader.Create(new StringReader(wave.GetCachedXml(writer.Settings))))
                        writer.WriteNode(xmlWavesReader, true);

                }
                writer.WriteEndElement();				
            }
            // Closes PhysioData.
            writer.WriteEndElement();

            // Closes the root element opened with the Type name.
            writer.WriteEndElement();
            // Always returns true; failures surface only as exceptions from the writer or from
            // parsing the cached XML.
            return true;
        }

        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileAlert ReadAlert(XmlReader reader)
        {
            MobileAlert alert = new MobileAlert();
            // The reader must sit on the Alert start tag; ReadStartElement checks the name and
            // steps inside it. Each following ReadElementString requires the next element to have
            // exactly the given name, so the child order in the XML is fixed.
            reader.ReadStartElement("Alert");
            // new Guid throws FormatException if the text is not in a recognized GUID format.
            alert.Id = new Guid(reader.ReadElementString("Id"));
            // These integer parses use the current culture and throw on text outside the type's
            // range, such as a Code above 65535.
            alert.Code = UInt16.Parse(reader.ReadElementString("Code"));
            alert.Source = UInt32.Parse(reader.ReadElementString("Source"));
            alert.SubtypeId = UInt32.Parse(reader.ReadElementString("SubtypeId"));
            alert.Label = reader.ReadElementString("Label");
            // The numeric text is cast to the enum without checking that the value is a defined
            // member.
            alert.Kind = (MobileAlertKinds)Int16.Parse(reader.ReadElementString("Kind"));
            alert.Severity = (MobileAlertTypes)Int16.Parse(reader.ReadElementString("Severity"));

            var time = reader.ReadElementString("OnsetTime");
            // Text in any other shape, such as a timestamp without an offset, throws
            // FormatException.
            alert.OnsetTime = DateTimeOffset.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
            var announceTime = reader.ReadElementString("AnnounceTime");
            alert.AnnounceTime = DateTimeOffset.ParseExact(announceTime, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);

            // Only the exact text 0 yields false; any other text, including an empty element,
            // yields true.
            alert.IsSilenced = reader.ReadElementString("IsSilenced").Equals("0") ? false : true;
            alert.IsEnded = reader.ReadElementString("IsEnded").Equals("0") ? false : true;

            // EndTime is parsed in every case, so it must hold a valid timestamp even when IsEnded
            // is false.
            var endTime = reader.ReadElementString("EndTime");
            alert.EndTime = DateTimeOffset.ParseExact(endTime, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);

            // The reader is left just after the last child read, still inside Alert; FromXml's
            // loop continues from there.
            return alert;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileNumeric ReadNumeric(XmlReader reader)
        {
            MobileNumeric numeric = new MobileNumeric();
            reader.ReadStartElement("Numeric");
            numeric.Id = new Guid(reader.ReadElementString("Id"));
            // Only the identity fields are read here; the attribute, compound and value elements
            // under Numeric are picked up by FromXml's loop, which attaches them to this object as
            // the current numeric.
            numeric.BasePhysioId = UInt32.Parse(reader.ReadElementString("BasePhysioId"));

            return numeric;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileNumericAttribute ReadNumericAttribute(XmlReader reader)
        {
            MobileNumericAttribute numericAttribute = new MobileNumericAttribute();
            reader.ReadStartElement("NumericAttribute");
            numericAttribute.Id = new Guid(reader.ReadElementString("Id"));
            numericAttribute.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
            numericAttribute.Label = reader.ReadElementString("Label");
            numericAttribute.UnitLabel = reader.ReadElementString("UnitLabel");
            // Color is hex ARGB text; for example FF00FF00 parses as the int -16711936, which
            // FromArgb turns into alpha 255, red 0, green 255, blue 0. HexNumber does not accept a
            // 0x prefix.
            int argb = Int32.Parse(reader.ReadElementString("Color"), NumberStyles.HexNumber);
            Color color = Color.FromArgb(argb);
            numericAttribute.Color = color;
            numericAttribute.MaxValues = Int16.Parse(reader.ReadElementString("MaxValues"));
            numericAttribute.Scale = UInt16.Parse(reader.ReadElementString("Scale"));
            numericAttribute.IsManual = reader.ReadElementString("IsManual").Equals("0") ? false : true;

            return numericAttribute;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileNumericLimit ReadNumericLimit(XmlReader reader)
        {
            MobileNumericLimit numericLimit = new MobileNumericLimit();
            reader.ReadStartElement("NumericLimit");
            numericLimit.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
            // The invariant culture makes the dot the decimal separator in every locale, so 37.5
            // is read as thirty-seven and a half.
            numericLimit.LowerLimit = Single.Parse(reader.ReadElementString("LowerLimit"), CultureInfo.InvariantCulture);
            numericLimit.UpperLimit = Single.Parse(reader.ReadElementString("UpperLimit"), CultureInfo.InvariantCulture);

            return numericLimit;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileNumericCompound ReadNumericCompound(XmlReader reader)
        {
            MobileNumericCompound numericCompound = new MobileNumericCompound();
            reader.ReadStartElement("NumericCompound");
            // Only the GUID is stored; no link to a parsed attribute object is made here.
            numericCompound.AttributeId = new Guid(reader.ReadElementString("AttributeId"));
            numericCompound.IsAperiodic = reader.ReadElementString("IsAperiodic").Equals("0") ? false : true;
            var time = reader.ReadElementString("Time");
            numericCompound.Time = DateTimeOffset.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
            numericCompound.DisplayValue = reader.ReadElementString("DisplayValue");

            return numericCompound;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileNumericValue ReadNumericValue(XmlReader reader)
        {
            MobileNumericValue numericValue = new MobileNumericValue();
            //NBP information should be on numeric value, not a physio data 

            numericValue.NbpInfo = EventXmlParseHelper.GetStringAttribute(reader, "NbpInfo", "");
            // Both attributes are read before ReadStartElement, because attributes can only be
            // read while the reader sits on the NumericValue start tag; after that call it has
            // moved on to the children.
            numericValue.NbpRepTime = EventXmlParseHelper.GetStringAttribute(reader, "NbpRepTime", "");
            
            reader.ReadStartElement("NumericValue");
            numericValue.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
            numericValue.Label = reader.ReadElementString("Label");
            numericValue.Value = Single.Parse(reader.ReadElementString("Value"), CultureInfo.InvariantCulture);
            numericValue.DisplayValue = reader.ReadElementString("DisplayValue");
            // The cast is unchecked, and Validity is read as a 32-bit integer while the alert
            // enums above are read as 16-bit.
            numericValue.Validity = (MobileValidityTypes)Int32.Parse(reader.ReadElementString("Validity"));
            numericValue.IsAlarmingOff = reader.ReadElementString("IsAlarmingOff").Equals("0") ? false : true;
            numericValue.UnitCode = UInt32.Parse(reader.ReadElementString("UnitCode"));
            // Unlike the other flags, only the exact text 1 counts as true; 0, empty or any other
            // text gives false.
            numericValue.IsOngoing = (reader.ReadElementString("IsOngoing") == "1");

            return numericValue;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileEnumeration ReadEnumeration(XmlReader reader)
        {
            MobileEnumeration enumeration = new MobileEnumeration();
            reader.ReadStartElement("Enumeration");
            enumeration.Id = new Guid(reader.ReadElementString("Id"));
            // As with ReadNumeric, the attribute and compound elements nested under Enumeration
            // are attached later by FromXml's loop.
            enumeration.BasePhysioId = UInt32.Parse(reader.ReadElementString("BasePhysioId"));

            return enumeration;
        }

        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileEnumerationAttribute ReadEnumerationAttribute(XmlReader reader)
        {
            MobileEnumerationAttribute enumerationAttribute = new MobileEnumerationAttribute();
            reader.ReadStartElement("EnumerationAttribute");
            enumerationAttribute.Id = new Guid(reader.ReadElementString("Id"));
            enumerationAttribute.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
            enumerationAttribute.Label = reader.ReadElementString("Label");
            enumerationAttribute.UnitLabel = reader.ReadElementString("UnitLabel");
            int argb = Int32.Parse(reader.ReadElementString("Color"), NumberStyles.HexNumber);
            Color color = Color.FromArgb(argb);
            enumerationAttribute.Color = color;
            enumerationAttribute.IsManual = reader.ReadElementString("IsManual").Equals("0") ? false : true;

            return enumerationAttribute;
        }

        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileEnumerationCompound ReadEnumerationCompound(XmlReader reader)
        {
            MobileEnumerationCompound enumerationCompound = new MobileEnumerationCompound();
            reader.ReadStartElement("EnumerationCompound");
            enumerationCompound.AttributeId = new Guid(reader.ReadElementString("AttributeId"));
            enumerationCompound.IsAperiodic = reader.ReadElementString("IsAperiodic").Equals("0") ? false : true;
            var time = reader.ReadElementString("Time");
            enumerationCompound.Time = DateTimeOffset.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);

            return enumerationCompound;
        }

        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileEnumerationValue ReadEnumerationValue(XmlReader reader)
        {
            MobileEnumerationValue enumerationValue = new MobileEnumerationValue();
            reader.ReadStartElement("EnumerationValue");
            enumerationValue.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
            // Value is kept as raw text, whereas a numeric value is parsed as a float.
            enumerationValue.Value = reader.ReadElementString("Value");
            enumerationValue.Validity = (MobileValidityTypes)Int32.Parse(reader.ReadElementString("Validity"));
            enumerationValue.UnitCode = UInt32.Parse(reader.ReadElementString("UnitCode"));

            return enumerationValue;
        }

        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileWave ReadWave(XmlReader reader)
        {
            MobileWave wave = new MobileWave();
            reader.ReadStartElement("Wave");
            wave.Id = new Guid(reader.ReadElementString("Id"));
            // Wave attributes and segments are attached to this wave later by FromXml's loop.
            wave.BasePhysioId = UInt32.Parse(reader.ReadElementString("BasePhysioId"));

            return wave;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileWaveAttribute ReadWaveAttribute(XmlReader reader)
        {
            MobileWaveAttribute waveAttribute = new MobileWaveAttribute();
            reader.ReadStartElement("WaveAttribute");
            waveAttribute.Id = new Guid(reader.ReadElementString("Id"));
            waveAttribute.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
            waveAttribute.Label = reader.ReadElementString("Label");
            int argb = Int32.Parse(reader.ReadElementString("Color"), NumberStyles.HexNumber);
            Color color = Color.FromArgb(argb);
            waveAttribute.Color = color;
            waveAttribute.Channel = UInt16.Parse(reader.ReadElementString("Channel"));
            waveAttribute.IsSlowWave = reader.ReadElementString("IsSlowWave").Equals("0") ? false : true;
            waveAttribute.IsDerived = reader.ReadElementString("IsDerived").Equals("0") ? false : true;
            // The scaled calibration bounds are unsigned 16-bit integers, while the absolute
            // bounds below are invariant-culture floats.
            waveAttribute.CalibrationScaledLower = UInt16.Parse(reader.ReadElementString("CalibrationScaledLower"));
            waveAttribute.CalibrationScaledUpper = UInt16.Parse(reader.ReadElementString("CalibrationScaledUpper"));
            waveAttribute.CalibrationAbsLower = Single.Parse(reader.ReadElementString("CalibrationAbsLower"), CultureInfo.InvariantCulture);
            waveAttribute.CalibrationAbsUpper = Single.Parse(reader.ReadElementString("CalibrationAbsUpper"), CultureInfo.InvariantCulture);
            waveAttribute.CalibrationType = (MobileCalibrationTypes)Int16.Parse(reader.ReadElementString("CalibrationType"));
            waveAttribute.UnitLabel = reader.ReadElementString("UnitLabel");
            waveAttribute.UnitCode = UInt32.Parse(reader.ReadElementString("UnitCode"));
            waveAttribute.ScaleLower = UInt16.Parse(reader.ReadElementString("ScaleLower"));
            waveAttribute.ScaleUpper = UInt16.Parse(reader.ReadElementString("ScaleUpper"));
            // High is read before Low, so EdgeFrequencyHigh must come first in the XML.
            waveAttribute.EdgeFrequencyHigh = Single.Parse(reader.ReadElementString("EdgeFrequencyHigh"), CultureInfo.InvariantCulture);
            waveAttribute.EdgeFrequencyLow = Single.Parse(reader.ReadElementString("EdgeFrequencyLow"), CultureInfo.InvariantCulture);
            waveAttribute.EcgLeadPlacement = (MobileEcgLeadPlacements)Int16.Parse(reader.ReadElementString("EcgLeadPlacement"));

            return waveAttribute;
        }
        /// <summary>
        /// Assumes that the top level type element has already been read.
        /// </summary>
        /// <param name="reader"></param>
        private static MobileWaveSegment ReadWaveSegment(XmlReader reader)
        {
            MobileWaveSegment waveSegment = new MobileWaveSegment();
            reader.ReadStartElement("WaveSegment");
            waveSegment.AttributeId = new Guid(reader.ReadElementString("AttributeId"));
            var time = reader.ReadElementString("Time");
            waveSegment.Time = DateTimeOffset.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
            waveSegment.SamplePeriod = UInt16.Parse(reader.ReadElementString("SamplePeriod"));
            // WaveSamples is hex text such as 34-12-78-56 or 34127856; an empty element leaves the
            // segment's Samples as the constructor set them.
            var sampleString = reader.ReadElementString("WaveSamples");
            if (!string.IsNullOrEmpty(sampleString))
            {
                // Passing false keeps each character pair in its written order.
                byte[] bytesArray = ToByteArray(sampleString,false);
                // Two bytes make one 16-bit sample, so the hex must encode an even number of
                // bytes; with an odd count the destination is one byte short and Buffer.BlockCopy
                // throws.
                waveSegment.WaveSamples.Samples = new UInt16[bytesArray.Length / 2];
                // BlockCopy copies raw bytes in the machine's byte order; on a little-endian
                // machine the bytes 34 12 become the sample 0x1234 (4660).
                Buffer.BlockCopy(bytesArray, 0, waveSegment.WaveSamples.Samples, 0, bytesArray.Length);
            }

            // Pace pulses, invalid ranges and unavailable ranges are not read here; FromXml
            // collects them after this returns.
            return waveSegment;
        }

        private static byte[] ToByteArray(string hexString, bool swapCharsPerByte)
        {
            // Dashes and spaces are removed before pairing, so 0A-1B and 0A 1B both give the bytes
            // 0x0A, 0x1B.
            var hex = hexString.Replace("-", string.Empty);
            hex = hex.Replace(" ", string.Empty);

            int charsLength = hex.Length;
            // Integer division drops a trailing odd character: ABC yields a single byte, 0xAB.
            int bytesLength = charsLength / 2;
            byte[] bytes = new byte[bytesLength];

            for (int i = 0; i < bytesLength; i++)
            {
                string twoHex = hex.Substring(i * 2, 2);
                // When set, the two characters of each pair are exchanged, so 1B is read as B1
                // (177).
                if (swapCharsPerByte)
                {
                    twoHex = string.Format("{0}{1}", twoHex.Substring(1, 1), twoHex.Substring(0, 1));
                }
                // Base 16 accepts upper or lower case and throws FormatException on any non-hex
                // character.
                bytes[i] = Convert.ToByte(twoHex, 16);
            }

            return bytes;
        }

        /// <summary>
        /// Assumes that the PaceMapSampleIndices start-tag has already been read.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="lastWaveSegment"></param>
        private static void ReadPacePulses(XmlReader reader, MobileWaveSegment lastWaveSegment)
        {
            // Each pass expects a Sample start tag, its text and its end tag. The loop's Read
            // lands on the start tag, the next Read on the text and the last Read on the closing
            // tag, so the following pass can move on to the next Sample.
            while (reader.Read())
            {
                // The loop stops at the first node that is not a Sample start tag, such as the
                // PacePulseSamples end tag, and also at any whitespace node the reader reports.
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "Sample") break;
                reader.Read();
                ushort sample;
                // Text that is not an unsigned 16-bit integer, such as -1 or 70000, is skipped
                // without error; <Sample>12</Sample> adds 12.
                if (ushort.TryParse(reader.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out sample))
                {
                    // FromXml passes the most recently read WaveSegment, so pulses go to that
                    // segment.
                    lastWaveSegment.PacePulseSamples.Add(sample);
                }
                reader.Read();
            }
        }

		/// <summary>
		/// Parses an XMLString and returns a MobilePhysiDataResponse object.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public static MobilePhysioDataResponse FromXml(XmlReader reader)
        {
            // These placeholders serve as the current parent of each kind. Until the first
            // Numeric, Enumeration, Wave or WaveSegment is read, children are attached to these
            // detached objects and do not appear in the result.
            MobilePhysioData physioData = new MobilePhysioData();
            MobileNumeric numeric = new MobileNumeric();
            MobileNumericAttribute numericAttribute = new MobileNumericAttribute();
            MobileNumericCompound numericCompound = new MobileNumericCompound();
            MobileEnumeration enumeration = new MobileEnumeration();
            MobileEnumerationCompound enumerationCompound = new MobileEnumerationCompound();
            MobileWave wave = new MobileWave();
            MobileWaveSegment waveSegment = new MobileWaveSegment();
            // oldSamples is the list that receives SampleRange pairs; it switches between a
            // segment's UnavailableSamples and its InvalidSamples.
            MobileIndexPairList oldSamples = new MobileIndexPairList();

            // Skips any declaration, comments and whitespace so the reader sits on the root
            // element.
            reader.MoveToContent();

            //Read up to the PhysioData Element
            reader.ReadStartElement();
            // The root is read without a name check; PhysioData must be its first child element.
            reader.ReadStartElement("PhysioData");

            // The header fields must appear directly inside PhysioData, in this order.
            physioData.BedId = reader.ReadElementString("BedId");
            physioData.PatientId = reader.ReadElementString("PatientId");
            var time = reader.ReadElementString("Time");
            physioData.Time = DateTimeOffset.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
            physioData.Sequence = ulong.Parse(reader.ReadElementString("Sequence"));
            // From here the XML nesting is not followed: every element below the header, including
            // those inside items, is seen in document order and handled only by its name.
            while (reader.Read())
            {

                // Text, end tags and whitespace are skipped; element names not listed below, such
                // as the Alerts or Waves containers, fall to the default case.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.Name;

                    switch (elementName)
                    {
                        case "Alert":
                            var alert = ReadAlert(reader);
                            physioData.Alerts.Add(alert);
                            break;
                        case "Numeric":
                            // The numeric becomes the current numeric, so the NumericAttribute and
                            // NumericCompound elements after it are added to it.
                            numeric = ReadNumeric(reader);
                            physioData.Numerics.Add(numeric);
                            break;
                        case "NumericAttribute":
                            var numAttribute = ReadNumericAttribute(reader);
                            numeric.NumericAttributes.Add(numAttribute);
                            // The attribute also becomes current, so the NumericLimit elements
                            // after it attach to it.
                            numericAttribute = numAttribute;
                            break;
                        case "NumericLimit":
                            var limit = ReadNumericLimit(reader);
                            numericAttribute.NumericLimits.Add(limit);
                            break;
                        case "NumericCompound":
                            var numCompound = ReadNumericCompound(reader);
                            numeric.NumericCompounds.Add(numCompound);

                            // NumericValue elements after this one go to this compound until the
                            // next NumericCompound.
                            numericCompound = numCompound;
                            break;
                        case "NumericValue":
                            var value = ReadNumericValue(reader);
                            numericCompound.NumericValues.Add(value);
                            break;
                        case "Enumeration":
                            var enums = ReadEnumeration(reader);
                            physioData.Enumerations.Add(enums);

                            enumeration = enums;
                            break;
                        case "EnumerationAttribute":
                            var attribute = ReadEnumerationAttribute(reader);
                            // Enumeration attributes have no children, so no current attribute is
                            // tracked.
                            enumeration.EnumerationAttributes.Add(attribute);
                            break;
                        case "EnumerationCompound":
                            var compound = ReadEnumerationCompound(reader);
                            enumeration.EnumerationCompounds.Add(compound);

                            enumerationCompound = compound;
                            break;
                        case "EnumerationValue":
                            var val = ReadEnumerationValue(reader);
                            enumerationCompound.EnumerationValues.Add(val);
                            break;
                        case "Wave":
                            var wav = ReadWave(reader);
                            physioData.Waves.Add(wav);

                            wave = wav;
                            break;
                        case "WaveAttribute":
                            var waveAtt = ReadWaveAttribute(reader);
                            wave.WaveAttributes.Add(waveAtt);
                            break;
                        case "WaveSegment":
                            var wavSegment = ReadWaveSegment(reader);

                            // The segment becomes current, so the pace pulses and sample ranges
                            // that follow attach to it.
                            waveSegment = wavSegment;
                            // A new segment points the range target at its UnavailableSamples, so
                            // SampleRange elements before any InvalidSamples element count as
                            // unavailable.
                            oldSamples = waveSegment.UnavailableSamples;

                            wave.WaveSegments.Add(wavSegment);
                            break;
                        case "InvalidSamples":
                            // After an InvalidSamples element, every SampleRange up to the next
                            // WaveSegment goes to this segment's InvalidSamples.
                            oldSamples = waveSegment.InvalidSamples;
                            break;
                        case "PacePulseSamples":
                            // The reader is on the PacePulseSamples start tag; ReadPacePulses
                            // reads the Sample elements that follow it.
                            ReadPacePulses(reader, waveSegment);
                            break;
                        case "SampleRange":
                            MobileIndexPair pair = new MobileIndexPair();
                            // Steps off the SampleRange start tag; ReadElementString then skips
                            // whitespace to reach Start, which must come before Stop. For example,
                            // Start 10 and Stop 20 add the pair 10 to 20 to the current range
                            // list.
                            reader.Read();
                            pair.Start = UInt16.Parse(reader.ReadElementString("Start"));
                            pair.Stop = UInt16.Parse(reader.ReadElementString("Stop"));
                            oldSamples.Add(pair);
                            break;
                        default:
                            break;
                    }
                }
            }

            // RequestId is not read from the XML, so the returned response keeps an empty
            // RequestId.
            MobilePhysioDataResponse response = new MobilePhysioDataResponse(physioData);
            return response;
        }

        #region public properties
        /// <summary>
        /// PhysioData needs to be protected with locks, if access from multiple threads occurs
        /// </summary>
        public MobilePhysioData PhysioData { get; set; } = null;

        /// <summary>
        /// Returns the response type for the Physio Data Response
        /// </summary>
        public MobileDeviceResponses Type { get { return MobileDeviceResponses.PhysioDataResponse; } }
        #endregion
    }
}
