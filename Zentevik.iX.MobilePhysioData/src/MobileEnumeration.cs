/*
 * Holds one enumeration metric: its ids, a list of enumeration attributes and a list of compounds
 * that each carry enumeration values. DataContract and protobuf serialize the properties, while
 * ToJson and GetXml write their own text formats by hand. Neither format includes CompositeId or
 * SourceDeviceId, and only JSON includes each attribute's ValuePhysioId. IsEqual compares the
 * scalar ids first and then the two lists position by position. GetCachedXml builds the XML once
 * under _lock and stores it in _cachedXml; ShallowCopy clears that cache in the copy.
 */
namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using Newtonsoft.Json;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile enumeration.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileEnumeration : IMobileMetric
    {
        // Fields
        Guid _id = Guid.Empty;
        uint _basePhysioId;
        Guid _compositeId = Guid.Empty;
        Guid _sourceDeviceId = Guid.Empty;
        MobileEnumerationAttributeList _enumerationAttributes = new MobileEnumerationAttributeList();
        MobileEnumerationCompoundList _enumerationCompounds = new MobileEnumerationCompoundList();
        /// <summary>
        /// An empty string means no XML has been cached yet. The property setters never reset this
        /// field, so after the first GetCachedXml call the cached text keeps the state from that
        /// call even if the lists or ids change later.
        /// </summary>
        string _cachedXml = string.Empty;
        /// <summary>
        /// GetCachedXml locks on this object. ShallowCopy copies the reference, so a copy and its
        /// original lock on the same object.
        /// </summary>
        object _lock = new object();

        /// <summary>
        /// Deserialization skips field initializers, so the lock object is created here.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            _lock = new object();
        }

        // Constants
        #region XML constants
        const string IdElement = "Id";
        const string LabelElement = "Label";
        const string EnumerationElement = "Enumeration";
        const string EnumerationAttributesElement = "EnumerationAttributes";
        const string EnumerationAttributeElement = "EnumerationAttribute";
        const string EnumerationCompoundsElement = "EnumerationCompounds";
        const string EnumerationCompoundElement = "EnumerationCompound";
        const string EnumerationValuesElement = "EnumerationValues";
        const string EnumerationValueElement = "EnumerationValue";
        const string ValuePhysioIdElement = "ValuePhysioId";
        const string IsAperiodicElement = "IsAperiodic";
        const string UnitLabelElement = "UnitLabel";
        const string BasePhysioIdElement = "BasePhysioId";
        const string PhysioIdElement = "PhysioId";
        const string ColorElement = "Color";
        const string IsManualElement = "IsManual";
        const string UnitCodeElement = "UnitCode";
        const string ValueElement = "Value";
        const string IsOngoingElement = "IsOngoing";
        const string AttributeIdElement = "AttributeId";
        const string ValidityElement = "Validity";
        /// <summary>
        /// Format string for int.ToString, giving uppercase hex with no zero padding. Opaque red
        /// has ARGB int -65536 and is written as "FFFF0000". Color.Empty gives 0 and is written as
        /// "0".
        /// </summary>
        const string HexElement = "X";
        const string Zero = "0";
        const string One = "1";
        /// <summary>
        /// The F specifiers drop trailing zero fraction digits, so a time with half a second writes
        /// ".5" rather than ".5000000". The zzz part writes the offset as hours and minutes, for
        /// example "+01:00".
        /// </summary>
        const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz";
        /// <summary>
        /// Element and property name for each compound's timestamp, used by both the XML and the
        /// JSON output.
        /// </summary>
        const string Time = "Time";
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the unique identifying identifier of the metric.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets or sets the PhysioId of the container metric for which the <see cref="MobileAttribute"/>s and <see cref="MobileCompound"/>s apply.
        /// <para/>
        /// The BasePhysioId allows separation between different categories of metrics while PhysioId allows per metric identification.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public uint BasePhysioId
        {
            get => _basePhysioId;
            set => _basePhysioId = value;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified metric is equal to current metric.
        /// <para>
        /// Equality is defined as having the same:
        /// Id,
        /// BasePhysioId,
        /// CompositeId,
        /// SourceDeviceId,
        /// EnumerationAttributes,
        /// EnumerationCompounds
        /// </para>
        /// </summary>
        /// <param name="metric">An object to compare with this object.</param>
        /// <returns>Returns true if the specified metric is equal to the current metric, otherwise false.</returns>
        public bool IsEqual(IMobileMetric metric)
        {
            // An exact type match is required, so an instance of a derived type never equals a
            // base instance, which also makes the cast below safe. A null metric throws here,
            // because GetType is called on it.
            if (metric.GetType() != GetType())
            {
                return false;
            }

            MobileEnumeration enumeration = (MobileEnumeration)metric;
            // The counts are checked before the loops, so both lists can be indexed by i without
            // going out of range. Two empty lists pass this check, and the loops then leave
            // sourceIsEqual true.
            if (!enumeration.Id.Equals(Id) || !enumeration.BasePhysioId.Equals(BasePhysioId) || !enumeration.CompositeId.Equals(CompositeId)
                || !enumeration.SourceDeviceId.Equals(SourceDeviceId) || !enumeration.EnumerationAttributes.Count.Equals(EnumerationAttributes.Count)
                || !enumeration.EnumerationCompounds.Count.Equals(EnumerationCompounds.Count))
            {
                return false;
            }

            bool sourceIsEqual = true;
            // The comparison is by position, so the same attributes in a different order make the
            // metrics unequal. Each element's IsEqual is called on the other metric's element,
            // with this metric's element as the argument.
            for (int i = 0; i < EnumerationAttributes.Count; i++)
            {
                if (!enumeration.EnumerationAttributes[i].IsEqual(EnumerationAttributes[i]))
                {
                    sourceIsEqual = false;
                    break;
                }
            }
            // This loop also runs when the attribute loop has already set sourceIsEqual to false;
            // the result still stays false.
            for (int i = 0; i < EnumerationCompounds.Count; i++)
            {
                if (!enumeration.EnumerationCompounds[i].IsEqual(EnumerationCompounds[i]))
                {
                    sourceIsEqual = false;
                    break;
                }
            }
            return sourceIsEqual;
        }

        /// <summary>
        /// Returns ALL the mobile attribute defined in this enumeration.
        /// </summary>
        /// <returns>The attributes of the metric.</returns>
        public IEnumerable<IMobileAttribute> GetAttributes()
        {
            // Returns the stored list itself, so a caller that casts it back and changes it
            // changes this metric.
            return EnumerationAttributes;
        }

        /// <summary>
        /// Returns true when the Enumeration metric contains data elements with periodic information.
        /// </summary>
        /// <returns>True when the Enumeration metric contains data elements with periodic information.</returns>
        public bool ContainsPeriodics()
        {
            // True as soon as one compound has IsAperiodic false. An empty compound list gives
            // false.
            return EnumerationCompounds.Exists(compound => !compound.IsAperiodic);
        }

        /// <summary>
        /// Gets or sets the mobile enumeration attributes.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public MobileEnumerationAttributeList EnumerationAttributes
        {
            get => _enumerationAttributes;
            set => _enumerationAttributes = value;
        }

        /// <summary>
        /// Gets or sets the mobile enumeration compounds.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public MobileEnumerationCompoundList EnumerationCompounds
        {
            get => _enumerationCompounds;
            set => _enumerationCompounds = value;
        }

        /// <summary>
        /// Gets or sets the unique identifying identifier of the mobile composite.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        public Guid CompositeId
        {
            get => _compositeId;
            set => _compositeId = value;
        }

        /// <summary>
        /// Gets or sets the mobile source device id.
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        public Guid SourceDeviceId
        {
            get => _sourceDeviceId;
            set => _sourceDeviceId = value;
        }

        /// <summary>
        /// Implementation of IMobileInfoObject.
        /// </summary>
        /// <returns>Shallow copied mobile enumeration.</returns>
        public MobileEnumeration ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares the attribute and compound
            // lists (and their elements) with the original. Adding to a list through either object
            // shows up in both.
            MobileEnumeration enumeration = (MobileEnumeration)MemberwiseClone();
            // Remove the cached xml because it is no longer applicable
            enumeration._cachedXml = string.Empty;
            return enumeration;
        }

        /// <summary>
        /// Implementation of IMobileInfoObject.
        /// </summary>
        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();
            // The JSON goes into sb through this StringWriter. Leaving the using block closes the
            // JsonTextWriter, which flushes it, so sb holds the whole object when it is read at
            // the end.
            StringWriter stringWriter = new StringWriter(sb);

            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                writer.WriteStartObject();
                writer.WritePropertyName(IdElement);
                writer.WriteValue(Id.ToString());
                writer.WritePropertyName(BasePhysioIdElement);
                writer.WriteValue(BasePhysioId.ToString());
                // The array uses the singular name "EnumerationAttribute", while the XML wraps its
                // items in a plural "EnumerationAttributes" element. Readers of each format must
                // expect that format's own name.
                writer.WritePropertyName(EnumerationAttributeElement);
                writer.WriteStartArray();
                foreach (MobileEnumerationAttribute enumerationAttribute in EnumerationAttributes)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName(IdElement);
                    writer.WriteValue(enumerationAttribute.Id.ToString());
                    writer.WritePropertyName(PhysioIdElement);
                    writer.WriteValue(enumerationAttribute.PhysioId.ToString());
                    writer.WritePropertyName(LabelElement);
                    writer.WriteValue(enumerationAttribute.Label);
                    writer.WritePropertyName(UnitLabelElement);
                    writer.WriteValue(enumerationAttribute.UnitLabel);
                    writer.WritePropertyName(ColorElement);
                    // Written in the same unpadded hex as in the XML, for example "FFFF0000" for
                    // opaque red.
                    writer.WriteValue(enumerationAttribute.Color.ToArgb().ToString(HexElement));
                    writer.WritePropertyName(IsManualElement);
                    writer.WriteValue(enumerationAttribute.IsManual ? One : Zero);
                    // ValuePhysioId is written only in JSON; GetXml leaves it out.
                    writer.WritePropertyName(ValuePhysioIdElement);
                    writer.WriteValue(enumerationAttribute.ValuePhysioId.ToString());
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                // The compound array is also named in the singular, and each entry holds its own
                // nested array of values.
                writer.WritePropertyName(EnumerationCompoundElement);
                writer.WriteStartArray();
                foreach (MobileEnumerationCompound enumerationCompound in EnumerationCompounds)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName(AttributeIdElement);
                    writer.WriteValue(enumerationCompound.AttributeId.ToString());
                    writer.WritePropertyName(IsAperiodicElement);
                    writer.WriteValue(enumerationCompound.IsAperiodic ? One : Zero);
                    writer.WritePropertyName(Time);
                    writer.WriteValue(enumerationCompound.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));
                    writer.WritePropertyName(EnumerationValueElement);
                    writer.WriteStartArray();
                    foreach (MobileEnumerationValue enumerationValue in enumerationCompound.EnumerationValues)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName(PhysioIdElement);
                        writer.WriteValue(enumerationValue.PhysioId.ToString());
                        writer.WritePropertyName(ValueElement);
                        // The XML path passes Value straight to WriteElementString, so Value is a
                        // string and both formats write the same text.
                        writer.WriteValue(enumerationValue.Value.ToString(CultureInfo.InvariantCulture));
                        writer.WritePropertyName(ValidityElement);
                        // Validity is written as its underlying integer, not its enum name, so
                        // readers must map the number back to the enum.
                        writer.WriteValue(((int)enumerationValue.Validity).ToString());
                        writer.WritePropertyName(UnitCodeElement);
                        writer.WriteValue(enumerationValue.UnitCode.ToString());
                        writer.WritePropertyName(IsOngoingElement);
                        writer.WriteValue(enumerationValue.IsOngoing ? One : Zero);
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Implementation of IMobileInfoObject.
        /// </summary>
        /// <param name="settings">The xml writing settings to use.</param>
        public string GetXml(XmlWriterSettings settings)
        {
            StringBuilder sb = new StringBuilder();
            // The caller's settings decide things such as the XML declaration and indentation.
            // Disposing the writer at the end of the using block flushes everything into sb.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement(EnumerationElement);
                writer.WriteElementString(IdElement, Id.ToString());
                writer.WriteElementString(BasePhysioIdElement, BasePhysioId.ToString());
                // The output nests like this: Enumeration, then EnumerationAttributes containing
                // EnumerationAttribute items, then EnumerationCompounds containing
                // EnumerationCompound items, each with an EnumerationValues list. The
                // WriteEndElement calls below must close these elements in reverse order.
                writer.WriteStartElement(EnumerationAttributesElement);
                foreach (MobileEnumerationAttribute enumerationAttribute in EnumerationAttributes)
                {
                    writer.WriteStartElement(EnumerationAttributeElement);
                    writer.WriteElementString(IdElement, enumerationAttribute.Id.ToString());
                    writer.WriteElementString(PhysioIdElement, enumerationAttribute.PhysioId.ToString());
                    writer.WriteElementString(LabelElement, enumerationAttribute.Label);
                    writer.WriteElementString(UnitLabelElement, enumerationAttribute.UnitLabel);
                    writer.WriteElementString(ColorElement, enumerationAttribute.Color.ToArgb().ToString(HexElement));
                    writer.WriteElementString(IsManualElement, enumerationAttribute.IsManual ? One : Zero);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement(EnumerationCompoundsElement);
                foreach (MobileEnumerationCompound enumerationCompound in EnumerationCompounds)
                {
                    writer.WriteStartElement(EnumerationCompoundElement);
                    writer.WriteElementString(AttributeIdElement, enumerationCompound.AttributeId.ToString());
                    writer.WriteElementString(IsAperiodicElement, enumerationCompound.IsAperiodic ? One : Zero);
                    writer.WriteElementString(Time, enumerationCompound.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));
                    writer.WriteStartElement(EnumerationValuesElement);
                    foreach (MobileEnumerationValue enumerationValue in enumerationCompound.EnumerationValues)
                    {
                        writer.WriteStartElement(EnumerationValueElement);
                        writer.WriteElementString(PhysioIdElement, enumerationValue.PhysioId.ToString());
                        // Passed through unchanged; WriteElementString escapes any reserved XML
                        // characters in the value.
                        writer.WriteElementString(ValueElement, enumerationValue.Value);
                        writer.WriteElementString(ValidityElement, ((int)enumerationValue.Validity).ToString());
                        writer.WriteElementString(UnitCodeElement, enumerationValue.UnitCode.ToString());
                        writer.WriteElementString(IsOngoingElement, enumerationValue.IsOngoing ? One : Zero);
                        writer.WriteEndElement();
                    }
                    // Closes EnumerationValues; the next call closes the EnumerationCompound that
                    // contains it.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                // Closes EnumerationCompounds; the final call closes the root Enumeration element.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Implementation of IMobileInfoObject.
        /// </summary>
        public string GetCachedXml(XmlWriterSettings settings)
        {
            // The lock makes the check and the store one step, so concurrent first callers build
            // the XML only once, and every caller gets the same string.
            lock (_lock)
            {
                if (string.IsNullOrEmpty(_cachedXml))
                {
                    // Only the first call's settings are used. Later calls with different settings
                    // still get the text built with the first settings until a ShallowCopy starts
                    // with an empty cache.
                    _cachedXml = GetXml(settings);
                }
                return _cachedXml;
            }
        }
        #endregion
    }
}
