/*
 * Converts a bed's physiological configuration (bed and patient identifiers plus its numeric,
 * enumeration and wave channels) to and from XML for mobile devices. ToXml walks a
 * MobilePhysioData held in PhysioConfig and writes a root element named after Type, containing a
 * PhysioConfig element with three item lists. FromXml reads that layout back into a new
 * MobilePhysioData and wraps it in a new response. The round trip keeps only one attribute set per
 * item, so the two methods are not exact inverses.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Linq;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    public class MobilePhysioConfigResponse : IMobileDeviceResponse
    {
        /// <summary>
        /// ToXml writes this constant, formatted with one decimal and invariant culture, as the "v"
        /// attribute; for example 3.0 becomes "3.0" in every locale.
        /// </summary>
        public const double Version = 3.0;

        /// <summary>
        /// Neither ToXml nor FromXml reads or sets this property, so a parsed response keeps the
        /// default of 3.0 whatever "v" the XML carried.
        /// </summary>
        public double V { get; set; } = Version;

        /// <summary>
        /// Not written by ToXml or read by FromXml.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Leaves PhysioConfig null, so it must be assigned before ToXml is called.
        /// </summary>
        public MobilePhysioConfigResponse()
        {}

        public MobilePhysioConfigResponse(MobilePhysioData physioConfig)
        {
            PhysioConfig = physioConfig;
        }

        public bool ToXml(XmlWriter writer)
        {
            // Open elements here must be matched by the end-element calls at the bottom of the
            // method, in reverse order.
            writer.WriteStartElement(Type.ToString());
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteStartElement("PhysioConfig");

            writer.WriteElementString("BedId", PhysioConfig.BedId.ToString());
            writer.WriteElementString("PatientId", PhysioConfig.PatientId);

            writer.WriteStartElement("Numerics");
            foreach (MobileNumeric numeric in PhysioConfig.Numerics)
            {
                writer.WriteStartElement("Numeric");
                writer.WriteElementString("Id", numeric.Id.ToString());
                writer.WriteElementString("BasePhysioId", numeric.BasePhysioId.ToString());
                // Only the last entry in the attribute list is written; Last throws
                // InvalidOperationException if the list is empty. For a numeric with attributes
                // [A, B], only B's PhysioId and Label appear.
                writer.WriteElementString("PhysioId", numeric.NumericAttributes.Last().PhysioId.ToString());
                writer.WriteElementString("Label", numeric.NumericAttributes.Last().Label);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Enumerations");
            foreach (MobileEnumeration enumeration in PhysioConfig.Enumerations)
            {
                writer.WriteStartElement("Enumeration");
                writer.WriteElementString("Id", enumeration.Id.ToString());
                writer.WriteElementString("BasePhysioId", enumeration.BasePhysioId.ToString());
                writer.WriteElementString("PhysioId", enumeration.EnumerationAttributes.Last().PhysioId.ToString());
                writer.WriteElementString("Label", enumeration.EnumerationAttributes.Last().Label);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Waves");
            foreach (MobileWave wave in PhysioConfig.Waves)
            {
                writer.WriteStartElement("Wave");
                writer.WriteElementString("Id", wave.Id.ToString());
                writer.WriteElementString("BasePhysioId", wave.BasePhysioId.ToString());
                writer.WriteElementString("PhysioId", wave.WaveAttributes.Last().PhysioId.ToString());
                writer.WriteElementString("Label", wave.WaveAttributes.Last().Label);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Closes PhysioConfig first, then the root element.
            writer.WriteEndElement();
            writer.WriteEndElement();
            // Always returns true; any failure surfaces as an exception instead.
            return true;
        }
        public static MobilePhysioConfigResponse FromXml(XmlReader reader)
        {
            MobilePhysioConfigResponse response;
            MobilePhysioData physioData = new MobilePhysioData();

            reader.MoveToContent();
            // Consumes the root start tag without checking its name, and skips its attributes,
            // including "v".
            reader.ReadStartElement();
            reader.ReadStartElement("PhysioConfig");
            // BedId and PatientId must be the first two children, in this order, or
            // ReadElementString throws.
            physioData.BedId = reader.ReadElementString("BedId");
            physioData.PatientId = reader.ReadElementString("PatientId");

            // Scans every remaining node to the end of the reader. The Numerics, Enumerations and
            // Waves containers match no branch and are stepped over, so items are recognised by
            // their own element names.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (String.Equals(reader.Name, "Numeric", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.ReadStartElement("Numeric");
                        MobileNumeric numeric = new MobileNumeric();
                        // The Id, BasePhysioId, PhysioId and Label children must come in this
                        // order. A bad Guid or number throws FormatException, and a value above
                        // 4294967295 throws OverflowException from UInt32.Parse.
                        numeric.Id = new Guid(reader.ReadElementString("Id"));
                        numeric.BasePhysioId = UInt32.Parse(reader.ReadElementString("BasePhysioId"));
                        // Each parsed item gets exactly one attribute entry, mirroring the single
                        // entry ToXml wrote.
                        MobileNumericAttribute numericAttribute = new MobileNumericAttribute();
                        numeric.NumericAttributes.Add(numericAttribute);
                        numericAttribute.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
                        numericAttribute.Label = reader.ReadElementString("Label");
                        physioData.Numerics.Add(numeric);
                    }
                    else if (String.Equals(reader.Name, "Enumeration", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.ReadStartElement("Enumeration");
                        MobileEnumeration enumeration = new MobileEnumeration();
                        enumeration.Id = new Guid(reader.ReadElementString("Id"));
                        enumeration.BasePhysioId = UInt32.Parse(reader.ReadElementString("BasePhysioId"));
                        MobileEnumerationAttribute enumerationAttribute = new MobileEnumerationAttribute();
                        enumeration.EnumerationAttributes.Add(enumerationAttribute);
                        enumerationAttribute.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
                        enumerationAttribute.Label = reader.ReadElementString("Label");
                        physioData.Enumerations.Add(enumeration);
                    }
                    else if (String.Equals(reader.Name, "Wave", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.ReadStartElement("Wave");
                        MobileWave wave = new MobileWave();
                        wave.Id = new Guid(reader.ReadElementString("Id"));
                        wave.BasePhysioId = UInt32.Parse(reader.ReadElementString("BasePhysioId"));
                        MobileWaveAttribute waveAttribute = new MobileWaveAttribute();
                        wave.WaveAttributes.Add(waveAttribute);
                        waveAttribute.PhysioId = UInt32.Parse(reader.ReadElementString("PhysioId"));
                        waveAttribute.Label = reader.ReadElementString("Label");
                        physioData.Waves.Add(wave);

                    }
                }
            }
            // The new response keeps the default V and an empty RequestId.
            response = new MobilePhysioConfigResponse(physioData);
            return response;
        }

        public MobilePhysioData PhysioConfig { get; set; }

        /// <summary>
        /// Also supplies the root element name that ToXml writes.
        /// </summary>
        public MobileDeviceResponses Type => MobileDeviceResponses.PhysioConfigResponse;
    }
}
