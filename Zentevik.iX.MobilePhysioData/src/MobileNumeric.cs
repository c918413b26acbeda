/*
 * MobileNumeric bundles a numeric metric's identity fields with a list of attributes and a list of
 * compounds, and carries DataContract and ProtoBuf attributes so both serializers can move it.
 * IsEqual checks the scalar fields first and then walks both lists by position, delegating each
 * element to its own IsEqual. ToJson and GetXml build two separate text forms by hand from the
 * same private name constants, writing numbers as strings and booleans as "1" or "0". GetCachedXml
 * keeps the first XML built under a per-instance lock, and ShallowCopy empties that cache so a
 * copy builds its own XML.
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
    /// An MobileNumeric object represents a collection of numeric attributes and multiple compounds with data for each.
    /// Since all compounds use the same attributes, the latest attributes are used at all times, until a new one is explicitly sent.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileNumeric : IMobileMetric
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the id of this Mobile Numeric metric
        /// </summary>
        /// <value>The id of the metric</value>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or sets the physioId of the top-level element that all numeric attributes are a child of.
        /// </summary>
        /// <value>The cuff physioId of the numeric</value>
        [DataMember]
        [ProtoMember(2)]
        public uint BasePhysioId
        {
            get { return this._basePhysioId; }
            set { this._basePhysioId = value; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Compares the shallow contents for equality
        /// </summary>
        /// <param name="metric">The metric to compare to</param>
        /// <returns>true if the models are equal, false otherwise</returns>
        public bool IsEqual(IMobileMetric metric)
        {
            // The check uses the exact runtime type, so an instance of a subclass never equals a
            // plain MobileNumeric. A null metric throws here, because GetType is called on it.
            if (metric.GetType() != this.GetType())
            {
                return false;
            }

            // After the exact type check above, this cast cannot fail.
            MobileNumeric otherNumeric = (MobileNumeric)metric;

            if (otherNumeric.Id.Equals(Id))
            {
                if (otherNumeric.BasePhysioId.Equals(BasePhysioId))
                {
                    if (otherNumeric.CompositeId.Equals(CompositeId))
                    {
                        if (otherNumeric.SourceDeviceId.Equals(SourceDeviceId))
                        {
                            // Both counts are compared before the loops, so the index loops below
                            // never read past the end of the other object's lists; for example, 3
                            // attributes against 2 returns false here.
                            if (otherNumeric.NumericAttributes.Count.Equals(NumericAttributes.Count))
                            {
                                if (otherNumeric.NumericCompounds.Count.Equals(NumericCompounds.Count))
                                {
                                    bool isEqual = true;

                                    // Attributes are matched by position, so the same attributes
                                    // in a different order make the objects unequal.
                                    // MobileNumericAttribute.IsEqual compares PhysioId, Label,
                                    // UnitLabel, Color, Scale, MaxValues and IsManual, so a
                                    // difference only in an attribute's Id or NumericLimits is not
                                    // detected.
                                    for (int index = 0; index < NumericAttributes.Count; index++)
                                    {
                                        if (!otherNumeric.NumericAttributes[index].IsEqual(NumericAttributes[index]))
                                        {
                                            isEqual = false;
                                            break;
                                        }
                                    }

                                    // This loop runs even after the attribute loop has set isEqual
                                    // to false; the result stays false either way, because nothing
                                    // sets it back to true.
                                    for (int index = 0; index < NumericCompounds.Count; index++)
                                    {
                                        if (!otherNumeric.NumericCompounds[index].IsEqual(NumericCompounds[index]))
                                        {
                                            isEqual = false;
                                            break;
                                        }
                                    }

                                    return isEqual;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the list of underlying attributes
        /// </summary>
        /// <returns>The list of attributes</returns>
        public IEnumerable<IMobileAttribute> GetAttributes()
        {
            // Returns the stored list object itself as an enumerable, not a copy.
            return this.NumericAttributes;
        }


        /// <summary>
        /// Indicates whether this object model has any periodic data
        /// </summary>
        /// <returns>true if it does, false otherwise</returns>
        public bool ContainsPeriodics()
        {
            // True as soon as any compound is periodic; an empty compound list gives false.
            return this.NumericCompounds.Exists(compound => !compound.IsAperiodic);
        }
        #endregion
        /// <summary>
        /// Gets or sets the associated numerics attributes
        /// </summary>
        /// <value>The numeric attributes associated with the Metric data points</value>
        [DataMember]
        [ProtoMember(3)]
        public MobileNumericAttributeList NumericAttributes
        {
            get { return this._numericAttributes; }
            set { this._numericAttributes = value; }
        }

        /// <summary>
        /// Gets or sets the numeric compounds
        /// </summary>
        /// <value>The numeric compounds which contains the data points</value>
        [DataMember]
        [ProtoMember(4)]
        public MobileNumericCompoundList NumericCompounds
        {
            get { return this._numericCompounds; }
            set { this._numericCompounds = value; }
        }

        /// <summary>
        /// Gets or sets the id of the composite label that this metric is associated with
        /// </summary>
        /// <value>The id of the compositeLabel</value>
        [DataMember]
        [ProtoMember(5)]
        public Guid CompositeId
        {
            get { return this._compositeId; }
            set { this._compositeId = value; }
        }

        /// <summary>
        /// Gets or sets the id of the source device that this metric originates from
        /// </summary>
        /// <value>The id of the original source device</value>
        [DataMember]
        [ProtoMember(6)]
        public Guid SourceDeviceId
        {
            get { return this._sourceDeviceId; }
            set { this._sourceDeviceId = value; }
        }

        /// <summary>
        /// Makes a sibling copy of this object such that they're separate but contain the same data.
        /// </summary>
        /// <returns>A copy of this object</returns>
        public MobileNumeric ShallowCopy()
        {
            // MemberwiseClone copies field references, so the copy shares this object's attribute
            // list, compound list and lock object; changes made to either list are seen by both
            // objects.
            MobileNumeric copy = (MobileNumeric)this.MemberwiseClone();
            // The copy starts with an empty cache, so its first GetCachedXml call builds fresh XML
            // from the shared lists.
            copy._cachedXml = string.Empty;
            return copy;
        }

        /// <summary>
        /// convert the metric into json string
        /// </summary>
        /// <returns>returns the json string</returns>
        public string ToJson()
        {
            // The JSON is written token by token, and each value is written as a string, so a
            // reader must parse numbers and the "1"/"0" flags from text.
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                writer.WriteStartObject();
                writer.WritePropertyName(IdElement);
                writer.WriteValue(this.Id.ToString());

                // BasePhysioId goes out as a decimal string, for example 150 becomes "150".
                writer.WritePropertyName(BasePhysioIdElement);
                writer.WriteValue(this.BasePhysioId.ToString());

                // Unlike the XML, the JSON array properties take the singular names
                // NumericAttribute, NumericLimit, NumericCompound and NumericValue, with no plural
                // wrapper.
                writer.WritePropertyName(NumericAttributeElement);
                writer.WriteStartArray();
                foreach (MobileNumericAttribute attribute in this.NumericAttributes)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName(IdElement);
                    writer.WriteValue(attribute.Id.ToString());

                    writer.WritePropertyName(PhysioIdElement);
                    writer.WriteValue(attribute.PhysioId.ToString());

                    writer.WritePropertyName(LabelElement);
                    writer.WriteValue(attribute.Label);

                    writer.WritePropertyName(UnitLabelElement);
                    writer.WriteValue(attribute.UnitLabel);

                    writer.WritePropertyName(ColorElement);
                    // The ARGB value is written as unpadded hex of the int. Opaque red gives
                    // 0xFFFF0000, which is negative as an int, and "X" prints its two's-complement
                    // form "FFFF0000", while an ARGB value of 0 prints just "0".
                    writer.WriteValue(attribute.Color.ToArgb().ToString("X"));

                    writer.WritePropertyName(MaxValuesElement);
                    writer.WriteValue(attribute.MaxValues.ToString());

                    writer.WritePropertyName(ScaleElement);
                    writer.WriteValue(attribute.Scale.ToString());

                    writer.WritePropertyName(IsManualElement);
                    writer.WriteValue(attribute.IsManual ? "1" : Zero);

                    writer.WritePropertyName(NumericLimitElement);
                    writer.WriteStartArray();
                    foreach (MobileNumericLimit limit in attribute.NumericLimits)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName(PhysioIdElement);
                        writer.WriteValue(limit.PhysioId.ToString());

                        writer.WritePropertyName(LowerLimitElement);
                        // Invariant culture keeps '.' as the decimal separator, so a limit of 12.5
                        // is written "12.5" even when the current culture uses a comma.
                        writer.WriteValue(limit.LowerLimit.ToString(CultureInfo.InvariantCulture));

                        writer.WritePropertyName(UpperLimitElement);
                        writer.WriteValue(limit.UpperLimit.ToString(CultureInfo.InvariantCulture));

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();

                writer.WritePropertyName(NumericCompoundElement);
                writer.WriteStartArray();
                foreach (MobileNumericCompound compound in this.NumericCompounds)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName(AttributeIdElement);
                    writer.WriteValue(compound.AttributeId.ToString());

                    writer.WritePropertyName(IsAperiodicElement);
                    writer.WriteValue(compound.IsAperiodic ? "1" : Zero);

                    // The time property name comes from the Time constant. The offset is always
                    // included, and the F specifiers drop trailing zeros, so 10:30:05.250 at
                    // +02:00 prints as "...T10:30:05.25+02:00".
                    writer.WritePropertyName(Time);
                    writer.WriteValue(compound.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));

                    writer.WritePropertyName(DisplayValueElement);
                    writer.WriteValue(compound.DisplayValue);

                    writer.WritePropertyName(NumericValueElement);
                    writer.WriteStartArray();
                    foreach (MobileNumericValue value in compound.NumericValues)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName(PhysioIdElement);
                        writer.WriteValue(value.PhysioId.ToString());

                        writer.WritePropertyName(LabelElement);
                        writer.WriteValue(value.Label);

                        writer.WritePropertyName(ValueElement);
                        writer.WriteValue(value.Value.ToString(CultureInfo.InvariantCulture));

                        writer.WritePropertyName(DisplayValueElement);
                        writer.WriteValue(value.DisplayValue);

                        writer.WritePropertyName(ValidityElement);
                        // Validity is written as its underlying integer, so renaming enum members
                        // leaves the output unchanged but renumbering them changes it.
                        writer.WriteValue(((int)value.Validity).ToString());

                        writer.WritePropertyName(IsAlarmingOffElement);
                        writer.WriteValue(value.IsAlarmingOff ? "1" : Zero);

                        writer.WritePropertyName(UnitCodeElement);
                        writer.WriteValue(value.UnitCode.ToString());

                        writer.WritePropertyName(IsOngoingElement);
                        writer.WriteValue(value.IsOngoing ? "1" : Zero);

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();

                writer.WriteEndObject();
            }

            // The builder is read only after both writers are disposed, so all written text has
            // reached it.
            return sb.ToString();
        }

        /// <summary>
        /// convert the metric into the xml string
        /// </summary>
        /// <param name="settings">The output format settings</param>
        /// <returns>returns the xml string</returns>
        public string GetXml(XmlWriterSettings settings)
        {
            // The XmlWriter writes into the same kind of StringBuilder, and the caller's settings
            // decide formatting details such as indentation.
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement(NumericElement);

                writer.WriteElementString(IdElement, this.Id.ToString());

                writer.WriteElementString(BasePhysioIdElement, this.BasePhysioId.ToString());

                // In the XML, each list is wrapped in a plural container element holding singular
                // child elements, for example NumericAttributes holding NumericAttribute entries.
                writer.WriteStartElement(NumericAttributesElement);
                foreach (MobileNumericAttribute attribute in this.NumericAttributes)
                {
                    writer.WriteStartElement(NumericAttributeElement);

                    writer.WriteElementString(IdElement, attribute.Id.ToString());

                    writer.WriteElementString(PhysioIdElement, attribute.PhysioId.ToString());

                    writer.WriteElementString(LabelElement, attribute.Label);

                    writer.WriteElementString(UnitLabelElement, attribute.UnitLabel);

                    writer.WriteElementString(ColorElement, attribute.Color.ToArgb().ToString("X"));

                    writer.WriteElementString(MaxValuesElement, attribute.MaxValues.ToString());

                    writer.WriteElementString(ScaleElement, attribute.Scale.ToString());

                    writer.WriteElementString(IsManualElement, attribute.IsManual ? "1" : Zero);

                    // Limits are nested inside their own attribute element, so each attribute
                    // carries its own limit list.
                    writer.WriteStartElement(NumericLimitsElement);
                    foreach (MobileNumericLimit limit in attribute.NumericLimits)
                    {
                        writer.WriteStartElement(NumericLimitElement);

                        writer.WriteElementString(PhysioIdElement, limit.PhysioId.ToString());

                        writer.WriteElementString(LowerLimitElement, limit.LowerLimit.ToString(CultureInfo.InvariantCulture));

                        writer.WriteElementString(UpperLimitElement, limit.UpperLimit.ToString(CultureInfo.InvariantCulture));

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteStartElement(NumericCompoundsElement);
                foreach (MobileNumericCompound compound in this.NumericCompounds)
                {
                    writer.WriteStartElement(NumericCompoundElement);

                    writer.WriteElementString(AttributeIdElement, compound.AttributeId.ToString());

                    writer.WriteElementString(IsAperiodicElement, compound.IsAperiodic ? "1" : Zero);

                    writer.WriteElementString(Time, compound.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));

                    writer.WriteElementString(DisplayValueElement, compound.DisplayValue);

                    writer.WriteStartElement(NumericValuesElement);
                    foreach (MobileNumericValue value in compound.NumericValues)
                    {
                        writer.WriteStartElement(NumericValueElement);

                        // NbpInfo and NbpRepTime appear only in the XML, as attributes of
                        // NumericValue. They must be written before any child element, because
                        // XmlWriter rejects attributes once element content has started.
                        writer.WriteAttributeString(NbpInfoAttribute, value.NbpInfo);

                        writer.WriteAttributeString(NbpRepTimeAttribute, value.NbpRepTime);

                        writer.WriteElementString(PhysioIdElement, value.PhysioId.ToString());

                        writer.WriteElementString(LabelElement, value.Label);

                        writer.WriteElementString(ValueElement, value.Value.ToString(CultureInfo.InvariantCulture));

                        writer.WriteElementString(DisplayValueElement, value.DisplayValue);

                        // This uses the same integer encoding of Validity as the JSON output.
                        writer.WriteElementString(ValidityElement, ((int)value.Validity).ToString());

                        writer.WriteElementString(IsAlarmingOffElement, value.IsAlarmingOff ? "1" : Zero);

                        writer.WriteElementString(UnitCodeElement, value.UnitCode.ToString());

                        writer.WriteElementString(IsOngoingElement, value.IsOngoing ? "1" : Zero);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteEndElement();

                // Close flushes any pending output into the builder before it is read below.
                writer.Close();
            }

            return sb.ToString();
        }

        /// <summary>
        /// get the cached xml string, generate a new one if cache is not valid
        /// </summary>
        /// <param name="settings">The output format settings</param>
        /// <returns>returns the cached xml string</returns>
        public string GetCachedXml(XmlWriterSettings settings)
        {
            // The lock makes the empty-check and the fill one step, so threads calling at the same
            // time build the XML once and all get the same string.
            lock (this._lock)
            {
                // An empty or null field means nothing is cached. After the first build, the cache
                // is never cleared here, so later calls return that first string even if other
                // settings are passed or the lists have changed since.
                if (string.IsNullOrEmpty(this._cachedXml))
                {
                    this._cachedXml = this.GetXml(settings);
                }

                return this._cachedXml;
            }
        }

        #region Private Members
        private Guid _id = Guid.Empty;
        private uint _basePhysioId;
        private Guid _compositeId = Guid.Empty;
        private Guid _sourceDeviceId = Guid.Empty;
        /// <summary>
        /// These names are shared by ToJson and GetXml, so changing one renames that field in both
        /// outputs.
        /// </summary>
        private const string IsManualElement = "IsManual";
        private const string UnitCodeElement = "UnitCode";
        private const string ValueElement = "Value";
        private const string IsOngoingElement = "IsOngoing";
        private const string AttributeIdElement = "AttributeId";
        private const string ValidityElement = "Validity";
        private const string HexElement = "X";
        private const string Zero = "0";
        private const string One = "1";
        /// <summary>
        /// The literal T separates date and time, and zzz writes the offset as, for example,
        /// "+02:00".
        /// </summary>
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz";
        private const string Time = "Time";
        private const string UnitLabelElement = "UnitLabel";
        private const string BasePhysioIdElement = "BasePhysioId";
        private const string PhysioIdElement = "PhysioId";
        private const string IsAperiodicElement = "IsAperiodic";
        private const string IdElement = "Id";
        private const string LabelElement = "Label";
        private const string NumericAttributesElement = "NumericAttributes";
        private const string NumericAttributeElement = "NumericAttribute";
        private const string NumericLimitsElement = "NumericLimits";
        private const string NumericLimitElement = "NumericLimit";
        private const string NumericCompoundsElement = "NumericCompounds";
        private const string NumericCompoundElement = "NumericCompound";
        private const string ColorElement = "Color";
        private const string MaxValuesElement = "MaxValues";
        private const string ScaleElement = "Scale";
        private const string DisplayValueElement = "DisplayValue";
        private const string LowerLimitElement = "LowerLimit";
        private const string NumericElement = "Numeric";
        private const string UpperLimitElement = "UpperLimit";
        private const string NumericValueElement = "NumericValue";
        private const string NumericValuesElement = "NumericValues";
        private const string IsAlarmingOffElement = "IsAlarmingOff";
        private const string NbpInfoAttribute = "NbpInfo";
        private const string NbpRepTimeAttribute = "NbpRepTime";

        private MobileNumericAttributeList _numericAttributes = new MobileNumericAttributeList();
        private MobileNumericCompoundList _numericCompounds = new MobileNumericCompoundList();
        /// <summary>
        /// An empty string marks the XML cache as not yet built, and only GetCachedXml fills it.
        /// </summary>
        private string _cachedXml = string.Empty;
        /// <summary>
        /// Each instance has its own lock object, which MemberwiseClone copies by reference, so
        /// shallow copies lock on the same object.
        /// </summary>
        private object _lock = new object( );

        /// <summary>
        /// Deserialization skips field initializers, so the lock object is created here.
        /// </summary>
        /// <param name="context">The streaming context</param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Without this, a serializer that skips field initializers would leave _lock null, and
            // GetCachedXml would throw when it tries to lock. The cache needs no reset here,
            // because string.IsNullOrEmpty also treats a null _cachedXml as not cached.
            this._lock = new object();
        }
        #endregion
    }
}
