/*
 * Holds one care event message and converts it to and from an XML Event element. ToXml and
 * ToLogXml both call one private writer. It emits attributes and simple elements, then Location,
 * Zone and Institution in a shape chosen by Version, then Origin, PatientIds, EventDetails and the
 * ringtone. The log form leaves out patient id entries and images. FromXml reads the attributes
 * first, then walks child elements by name and hands EventDetails and Numerics to private readers.
 * Every reading branch consumes its whole element, so the loop always lands on the next sibling or
 * the parent's end tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Most state lives in private fields behind pass-through properties. Logic beyond that sits in
    /// the XML methods, in Equals and GetHashCode, in GetDisplayBedLabel and in the
    /// EventInfoProperties flag packing.
    /// </summary>
    [Serializable]
    public class EventInfo : IXmlEventMessage, IXmlConvertible, IEventMessage
    {
        /// <summary>
        /// Event Info with Aliases.
        /// </summary>
        public const double Version4_3 = 4.3;
        /// <summary>
        /// Event Info without Aliases.
        /// </summary>
        public const double Version3_1 = 3.1;

        /// <summary>
        /// Decides the XML shape in ToXml. Any value above Version3_1, such as the default 4.3,
        /// writes Location, Zone and Institution as elements with attributes and an Aliases list. A
        /// value of 3.1 or below writes them as plain text elements.
        /// </summary>
        private double _version = Version4_3;

        /// <summary>
        /// Starts empty, which is also the fallback FromXml uses when the RequestId attribute is
        /// absent.
        /// </summary>
        private string _requestId = string.Empty;

        private Guid _alertId = Guid.Empty;

        private Guid _eventId = Guid.Empty;

        /// <summary>
        /// -1 marks a sequence id that was never assigned. FromXml falls back to the same -1 when
        /// the SeqId or LastSeqId attribute is missing, so an unset value round-trips.
        /// </summary>
        private long _sequenceId = -1;
        private long _lastUpdateSequenceId = -1;

        private string _header = string.Empty;

        private string _text = string.Empty;
        /// <summary>
        /// Stamped with the UTC time when the object is built. FromXml overwrites it, and when
        /// ReceiveTime is missing it uses the time of reading, so such an event looks newly
        /// received.
        /// </summary>
        private DateTimeOffset _receiveDate = DateTimeOffset.UtcNow;

        /// <summary>
        /// MinValue means no event time. ToXml writes an empty DateTime element for it, and FromXml
        /// leaves the field untouched when that element is empty, so the sentinel survives a round
        /// trip.
        /// </summary>
        private DateTimeOffset _eventTime = DateTimeOffset.MinValue;

        /// <summary>
        /// Enum fields like this one are written as their numeric value cast to short and cast back
        /// on read, so the XML carries numbers rather than names.
        /// </summary>
        private EventSeverities _severity = EventSeverities.Unknown;

        private EventKinds _kind = EventKinds.Unknown;

        private string _location = string.Empty;
        /// <summary>
        /// MobileLocation is written only in the attribute form used above version 3.1.
        /// GetDisplayBedLabel prefers it over _location when it is non-empty.
        /// </summary>
        private string _mobileLocation = string.Empty;

        /// <summary>
        /// The alias lists are written only above version 3.1. FromXml replaces the whole list with
        /// a new one from ReadAliases, so a list reference taken earlier from the getter no longer
        /// reflects the object after a read.
        /// </summary>
        private List<string> _locationAliases = new List<string>();

        private string _zone = string.Empty;

        private List<string> _zoneAliases = new List<string>();

        private string _institution = string.Empty;

        private List<string> _institutionAliases = new List<string>();

        /// <summary>
        /// Written as 1 or 0 through Convert.ToUInt16. On read, Convert.ToInt16 and then
        /// Convert.ToBoolean turn any nonzero number true, so "2" also reads back as true.
        /// </summary>
        private bool _allowDelay = true;

        private Guid _eventRingtoneId = Guid.Empty;

        /// <summary>
        /// Written as the Loops attribute of the Ringtone element. FromXml keeps the current value
        /// when that attribute is missing or empty.
        /// </summary>
        private short _ringtoneLoops = 1;

        private string _product = string.Empty;

        private string _vendor = string.Empty;

        private string _operator = string.Empty;

        private string _deviceInternalName = string.Empty;

        private string _deviceDisplayName = string.Empty;

        /// <summary>
        /// Written as a decimal string. FromXml parses it with int.Parse and keeps this default of
        /// 1 when the Priority element is empty.
        /// </summary>
        private int _priority = 1;


        /// <summary>
        /// FromXml appends parsed numerics and images to these existing collections instead of
        /// replacing them. Reading into an object that already holds entries keeps the old ones
        /// alongside the new.
        /// </summary>
        private EventNumericList _numerics = new EventNumericList();

        private string _additionalText = string.Empty;

        private EventImageList _images = new EventImageList();  

        /// <summary>
        /// No property setter exists for this field, so this one dictionary serves the whole
        /// object. Entries are keyed by EventActions and written as Action elements with a numeric
        /// Type attribute; a repeated Type on read overwrites the earlier value.
        /// </summary>
        private readonly EventActionToValueDictionary _actions = new EventActionToValueDictionary();

        /// <summary>
        /// Written only by ToXml, not ToLogXml. On read, each Id element's numeric Type becomes the
        /// key, so a duplicate Type keeps the last value read.
        /// </summary>
        private EventPatientIdsToValueDictionary _patientIds = new EventPatientIdsToValueDictionary();

        private string _patientDisplayName = string.Empty;

        private string _patientUniqueId = string.Empty;

        private string _stayId = string.Empty;

        private string _sourcePatientId = string.Empty;

        /// <summary>
        /// These identifiers are written as plain decimal strings and parsed back with the matching
        /// unsigned parser. A negative value, or one too large for the type, makes the parse throw;
        /// for example, 70000 does not fit a ushort Code.
        /// </summary>
        ushort _source;
        ushort _code;
        uint _subtypeId;
        int _vibrateDuration;
        /// <summary>
        /// Written as a short and cast straight back to ReminderTypes on read.
        /// </summary>
        private ReminderTypes _reminderType;

        /// <summary>
        /// Active, current and escalate travel with _isEnded in the Properties attribute through
        /// EventInfoProperties. The first three start true, so a new event packs IsActive,
        /// IsCurrent and CanEscalate.
        /// </summary>
        private bool _isCurrentEvent = true;

        private bool _isActiveEvent = true;

        private bool _canEscalate = true;

        /// <summary>
        /// _isEnded is part of Properties. _isDeleted, _isRead and _isReviewOnly are not written by
        /// ToXml, so they keep their values only within this object.
        /// </summary>
        private bool _isEnded;
        private bool _isDeleted;
        private bool _isRead;
        private bool _isReviewOnly;
        /// <summary>
        /// Unlike the flags above, this one has its own ShouldReportOnly element, written as 1 or
        /// 0.
        /// </summary>
        private bool _shouldReportOnly;

        /// <summary>
        /// Starts true and is not part of the XML, so an event built and then filled by FromXml
        /// reports complete unless a caller clears it.
        /// </summary>
        private bool _isComplete = true;

        #region Serialization

        /// <summary>
        /// Writes one Image element per entry. LayoutFormat goes out as its short enum value and
        /// ScrollCenter in invariant culture, followed by the Data text and an OverlayImages
        /// wrapper that appears even with no overlays. ReadEventDetails reads this same layout
        /// back.
        /// </summary>
        private void WriteImages(XmlWriter writer)
        {
            // The caller writes the surrounding Images element, so this method only writes the
            // children.
            foreach (ImageInfo imageInfo in _images)
            {
                writer.WriteStartElement("Image");
                writer.WriteAttributeString("LayoutFormat", ((short)imageInfo.LayoutFormat).ToString());
                writer.WriteAttributeString("ScrollCenter", imageInfo.ScrollCenter.ToString(CultureInfo.InvariantCulture));

                writer.WriteStartElement("Data");
                writer.WriteString(imageInfo.ImageString);
                writer.WriteEndElement();

                writer.WriteStartElement("OverlayImages");
                foreach (string overlayString in imageInfo.OverlayStrings)
                {
                    writer.WriteStartElement("OverlayImage");
                    writer.WriteString(overlayString);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes each numeric as a Numeric element with an Id attribute and one child element per
        /// field. ReadNumericDetails dispatches by element name, so the child order here is not
        /// needed on read; the caller supplies the Numerics wrapper.
        /// </summary>
        private void WriteNumerics(XmlWriter writer)
        {
            foreach (EventNumeric numeric in _numerics)
            {
                writer.WriteStartElement("Numeric");
                writer.WriteAttributeString("Id", numeric.Id.ToString());
                writer.WriteElementString("BasePhysioId", numeric.BasePhysioId.ToString());
                writer.WriteElementString("PhysioId", numeric.PhysioId.ToString());
                writer.WriteElementString("Label", numeric.Label);
                writer.WriteElementString("DisplayValue", numeric.DisplayValue);
                // Hex of the signed ARGB integer. Opaque red is 0xFFFF0000, which is -65536 as an
                // int and is written as "FFFF0000"; the reader's Convert.ToInt32 with base 16
                // turns those eight digits back into -65536.
                writer.WriteElementString("Color", numeric.Color.ToArgb().ToString("X"));
                writer.WriteElementString("UnitLabel", numeric.UnitLabel);
                writer.WriteElementString("IsAperiodic", numeric.IsAperiodic ? "1" : "0");

                // The time stays empty unless the numeric is aperiodic. A periodic numeric
                // therefore carries an empty AperiodicTime, which the reader skips.
                string aperiodicTime = string.Empty;
                if (numeric.IsAperiodic)
                {
                    // Same pattern that ReadNumericDetails and FromXml pass to ParseExact. The F
                    // digits drop trailing zeros of the fraction, and zzz keeps the offset in a
                    // form such as +02:00, so the offset survives the round trip.
                    aperiodicTime = numeric.AperiodicTime.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                }

                writer.WriteElementString("AperiodicTime", aperiodicTime);
                // MaxValues is read back with short.Parse and Scale with ushort.Parse, matching
                // their numeric ranges.
                writer.WriteElementString("MaxValues", numeric.MaxValues.ToString());
                writer.WriteElementString("Scale", numeric.Scale.ToString());
                writer.WriteStartElement("NumericElements");
                foreach (EventNumericElement numericElement in numeric.NumericElements)
                {
                    writer.WriteStartElement("NumericElement");
                    writer.WriteElementString("PhysioId", numericElement.PhysioId.ToString());
                    writer.WriteElementString("Label", numericElement.Label);
                    // NaN becomes an empty element, and the reader then skips the parse, so the
                    // element keeps its starting value. Invariant culture keeps the decimal point,
                    // e.g. 1.5 stays "1.5" and never becomes "1,5".
                    string valueString = (float.IsNaN(numericElement.Value) ? string.Empty : numericElement.Value.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("Value", valueString);
                    writer.WriteElementString("DisplayValue", numericElement.DisplayValue);
                    string lowerLimitString = (float.IsNaN(numericElement.LowerLimit) ? string.Empty : numericElement.LowerLimit.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("LowerLimit", lowerLimitString);
                    string upperLimitString = (float.IsNaN(numericElement.UpperLimit) ? string.Empty : numericElement.UpperLimit.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("UpperLimit", upperLimitString);
                    // Written from an int cast but read back with short.Parse, so the enum value
                    // has to fit in a short.
                    writer.WriteElementString("Validity", ((int)numericElement.Validity).ToString());
                    writer.WriteElementString("AlarmingOff", numericElement.IsAlarmingOff ? "1" : "0");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Called with the reader on the Numerics element; it fills _numerics and leaves the reader
        /// on the node after Numerics. An empty &lt;Numerics/&gt; has no end tag and goes straight
        /// to the final Read, which steps past it. Otherwise the loop reads Numeric children until
        /// the Numerics end tag, which the final Read then consumes.
        /// </summary>
        private void ReadNumericDetails(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("Numerics");

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    EventNumeric eventNumeric = new EventNumeric();

                    // The Id attribute must be read while the reader still sits on the Numeric
                    // start tag, because ReadStartElement moves off it. A missing Id leaves the
                    // new numeric's starting value, and a malformed one makes new Guid throw.
                    string idString = reader.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(idString))
                    {
                        eventNumeric.Id = new Guid(idString);
                    }

                    reader.ReadStartElement("Numeric");

                    // Each case must leave the reader on the next child or on the Numeric end tag.
                    // ReadElementContentAsString consumes a whole text element, and Skip consumes
                    // an unknown element with its subtree.
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {                      
                        string name = reader.Name;
                        switch (name)
                        {
                            case "BasePhysioId":
                                string basePhysioIdString = reader.ReadElementContentAsString();
                                // An empty value keeps the default instead of passing an empty
                                // string to uint.Parse, which would throw. The same guard repeats
                                // for the other parsed fields below.
                                if (string.IsNullOrEmpty(basePhysioIdString))
                                {
                                    break;
                                }
                                eventNumeric.BasePhysioId = uint.Parse(basePhysioIdString);
                                break;

                            case "PhysioId":
                                string physioIdString = reader.ReadElementContentAsString();
                                if (string.IsNullOrEmpty(physioIdString))
                                {
                                    break;
                                }
                                eventNumeric.PhysioId = uint.Parse(physioIdString);
                                break;

                            case "Label":
                                eventNumeric.Label = reader.ReadElementContentAsString();
                                break;

                            case "DisplayValue":
                                eventNumeric.DisplayValue = reader.ReadElementContentAsString();
                                break;


                            case "Color":
                                string colorString = reader.ReadElementContentAsString();
                                if (string.IsNullOrEmpty(colorString))
                                {
                                    break;
                                }
                                // Eight hex digits give the full 32-bit pattern, including a
                                // negative result when alpha is 0x80 or above. FromArgb then takes
                                // the alpha, red, green and blue bytes from that integer.
                                int colorArgb = Convert.ToInt32(colorString, 16);
                                eventNumeric.Color = Color.FromArgb(colorArgb);

                                break;

                            case "UnitLabel":
                                eventNumeric.UnitLabel = reader.ReadElementContentAsString();
                                break;

                            case "IsAperiodic":
                                string aperiodicString = reader.ReadElementContentAsString();
                                if (string.IsNullOrEmpty(aperiodicString))
                                {
                                    break;
                                }
                                // Only exactly "1" counts as true; "0", "true" or anything else
                                // reads as false.
                                eventNumeric.IsAperiodic = aperiodicString.Equals("1");
                                break;

                            case "AperiodicTime":
                                string aperiodicTimeString = reader.ReadElementContentAsString();
                                if (string.IsNullOrEmpty(aperiodicTimeString))
                                {
                                    break;
                                }
                                // ParseExact throws FormatException when the text does not match
                                // the writer's pattern, which aborts the whole read.
                                eventNumeric.AperiodicTime = DateTimeOffset.ParseExact(aperiodicTimeString, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                                break;

                            case "MaxValues":
                                string maxValuesString = reader.ReadElementContentAsString();
                                if (string.IsNullOrEmpty(maxValuesString))
                                {
                                    break;
                                }
                                eventNumeric.MaxValues = short.Parse(maxValuesString);
                                break;

                            case "Scale":
                                string scaleString = reader.ReadElementContentAsString();
                                if (string.IsNullOrEmpty(scaleString))
                                {
                                    break;
                                }
                                eventNumeric.Scale = ushort.Parse(scaleString);
                                break;

                            case "NumericElements":

                                // An empty NumericElements element has no end tag, so only a
                                // non-empty one is entered. Either way, the Read below moves past
                                // the empty element or past the end tag left by the inner loop.
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement("NumericElements");

                                    while (reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        EventNumericElement eventNumericElement = new EventNumericElement();
                                        // Each NumericElement child is handled by name, like the
                                        // numeric's own fields. An unknown name is skipped, so
                                        // extra elements from a newer writer do not stop the read.
                                        reader.ReadStartElement("NumericElement");

                                        while (reader.NodeType != XmlNodeType.EndElement)
                                        {
                                            switch (reader.Name)
                                            {
                                                case "PhysioId":
                                                    string elementPhysioIdString = reader.ReadElementContentAsString();
                                                    if (string.IsNullOrEmpty(elementPhysioIdString))
                                                    {
                                                        break;
                                                    }
                                                    eventNumericElement.PhysioId = uint.Parse(elementPhysioIdString);
                                                    break;

                                                case "Label":
                                                    eventNumericElement.Label = reader.ReadElementContentAsString();
                                                    break;

                                                case "Value":
                                                    string valueString = reader.ReadElementContentAsString();
                                                    if (string.IsNullOrEmpty(valueString))
                                                    {
                                                        break;
                                                    }
                                                    // Parsed in invariant culture to match the writer,
                                                    // so "1.5" reads as one and a half whatever the
                                                    // thread culture is.
                                                    eventNumericElement.Value = float.Parse(valueString, CultureInfo.InvariantCulture);
                                                    break;

                                                case "DisplayValue":
                                                    eventNumericElement.DisplayValue = reader.ReadElementContentAsString();
                                                    break;

                                                case "LowerLimit":
                                                    string lowerLimitString = reader.ReadElementContentAsString();
                                                    if (string.IsNullOrEmpty(lowerLimitString))
                                                    {
                                                        break;
                                                    }
                                                    eventNumericElement.LowerLimit = float.Parse(lowerLimitString, CultureInfo.InvariantCulture);
                                                    break;

                                                case "UpperLimit":
                                                    string upperLowerLimitString = reader.ReadElementContentAsString();
                                                    if (string.IsNullOrEmpty(upperLowerLimitString))
                                                    {
                                                        break;
                                                    }
                                                    eventNumericElement.UpperLimit = float.Parse(upperLowerLimitString, CultureInfo.InvariantCulture);
                                                    break;

                                                case "Validity":
                                                    string validityString = reader.ReadElementContentAsString();
                                                    if (string.IsNullOrEmpty(validityString))
                                                    {
                                                        break;
                                                    }
                                                    // The short is cast to EventValidityTypes as it is,
                                                    // so the value written from the enum comes back
                                                    // unchanged.
                                                    eventNumericElement.Validity = (EventValidityTypes)short.Parse(validityString);
                                                    break;
                                                case "AlarmingOff":
                                                    string numericOnOffString = reader.ReadElementContentAsString();
                                                    // No empty check is needed here: an empty string is
                                                    // simply not equal to "1" and gives false.
                                                    eventNumericElement.IsAlarmingOff = numericOnOffString.Equals("1");
                                                    break;
                                                default:
                                                    reader.Skip();
                                                    break;
                                            }
                                        }
                                        // Closes NumericElement before the element is added, so
                                        // the reader is on the next NumericElement or on the
                                        // NumericElements end tag.
                                        reader.ReadEndElement();

                                        eventNumeric.NumericElements.Add(eventNumericElement);
                                    }
                                }

                                reader.Read();
                                break;

                            default:
                                reader.Skip();
                                break;
                        }
                    }

                    // Closes the Numeric element. The numeric is appended only after all its
                    // children have parsed, so a parse exception does not add a half-filled entry.
                    reader.ReadEndElement();

                    _numerics.Add(eventNumeric);
                }
            }

            reader.Read();
        }

        /// <summary>
        /// Called from FromXml with the reader on EventDetails. It handles AdditionalText,
        /// Numerics, Images and Actions by name and skips anything else. The final Read steps past
        /// the EventDetails end tag or the empty element. Images and Actions are parsed inline with
        /// the same pattern as Numerics: check for an empty element, loop to the end tag, then
        /// Read.
        /// </summary>
        private void ReadEventDetails(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("EventDetails");

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string name = reader.Name;
                    switch (name)
                    {
                        case "AdditionalText":
                            _additionalText = reader.ReadElementContentAsString();
                            break;

                        case "Numerics":
                            ReadNumericDetails(reader);
                            break;

                        case "Images":

                            // ToLogXml writes no Images element, so in that case this branch never
                            // runs and _images keeps what it held before.
                            if (!reader.IsEmptyElement)
                            {
                                reader.ReadStartElement("Images");

                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    ImageInfo imageInfo = new ImageInfo();

                                    // LayoutFormat and ScrollCenter are attributes, so they are
                                    // read before ReadStartElement leaves the Image start tag.
                                    // Each is optional and keeps the ImageInfo default when
                                    // missing or empty.
                                    string attributeString = reader.GetAttribute("LayoutFormat");
                                    if (!string.IsNullOrEmpty(attributeString))
                                    {
                                        imageInfo.LayoutFormat = (ImageLayoutFormats)short.Parse(attributeString);
                                    }

                                    attributeString = reader.GetAttribute("ScrollCenter");
                                    if (!string.IsNullOrEmpty(attributeString))
                                    {
                                        imageInfo.ScrollCenter = float.Parse(attributeString, CultureInfo.InvariantCulture);
                                    }

                                    // An empty <Image/> still yields an ImageInfo that carries
                                    // only the attribute values.
                                    if (!reader.IsEmptyElement)
                                    {
                                        reader.ReadStartElement("Image");

                                        while (reader.NodeType != XmlNodeType.EndElement)
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Data":
                                                    imageInfo.ImageString = reader.ReadElementContentAsString();
                                                    break;

                                                case "OverlayImages":

                                                    if (!reader.IsEmptyElement)
                                                    {
                                                        reader.ReadStartElement("OverlayImages");

                                                        while (reader.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            // ReadElementString consumes one OverlayImage
                                                            // element and throws when the child has a different
                                                            // name. Overlays keep their document order because
                                                            // each is appended.
                                                            string overlayStrings = reader.ReadElementString("OverlayImage");
                                                            imageInfo.OverlayStrings.Add(overlayStrings);
                                                        }
                                                    }

                                                    // Steps past an empty <OverlayImages/> or the end
                                                    // tag left by the loop above, so the Image loop
                                                    // resumes at the next sibling.
                                                    reader.Read();
                                                    break;

                                                default:
                                                    reader.Skip();
                                                    break;
                                            }
                                        }
                                    }

                                    _images.Add(imageInfo);

                                    // For a non-empty image this consumes the Image end tag left
                                    // by the loop; for an empty <Image/> it moves past the element
                                    // itself.
                                    reader.Read();
                                }
                            }

                            reader.Read();
                            break;

                        case "Actions":
                            if (!reader.IsEmptyElement)
                            {
                                reader.ReadStartElement("Actions");

                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    // Each Action needs a numeric Type attribute, because
                                    // short.Parse throws on a missing or non-numeric one.
                                    // ReadElementString then consumes the whole Action element,
                                    // and assigning through the indexer keeps the last value for a
                                    // repeated Type.
                                    EventActions eventAction = (EventActions)short.Parse(reader.GetAttribute("Type"));
                                    _actions[eventAction] = reader.ReadElementString("Action");
                                }
                            }

                            reader.Read();
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            reader.Read();
        }

        /// <summary>
        /// Shared writer behind ToXml and ToLogXml. It writes one complete Event element, so the
        /// caller's writer must be where an element may start. When includeImagesAndPatientInfo is
        /// false, the PatientIds wrapper is written without children and the Images element is left
        /// out. The patient attributes and PatientDisplayName are written either way.
        /// </summary>
        private void ToXml(XmlWriter writer, bool includeImagesAndPatientInfo)
        {
            // True for any version above 3.1. The default 4.3 takes the attribute-and-aliases
            // branches below, while 3.1 takes the plain text branches; a value such as 4.0 counts
            // as the aliases form too.
            bool isVersion3 = _version > Version3_1;
            writer.WriteStartElement("Event");
            // F1 in invariant culture gives one decimal with a dot, e.g. 4.3 becomes "4.3" and 4.0
            // becomes "4.0".
            writer.WriteAttributeString("v", _version.ToString("F1", CultureInfo.InvariantCulture));

            // XmlWriter needs every attribute before the first child, so all attributes come ahead
            // of EventId. Each default here matches the fallback FromXml uses for the same
            // attribute, except ReceiveTime, which FromXml replaces with the current time.
            EventXmlParseHelper.WriteAttribute(writer, "RequestId", _requestId, "");
            EventXmlParseHelper.WriteAttribute(writer, "SeqId", _sequenceId, -1L);
            EventXmlParseHelper.WriteAttribute(writer, "LastSeqId", _lastUpdateSequenceId, -1L);
            // Packs IsActive, IsCurrent, CanEscalate and IsEnded into one integer through the
            // EventInfoProperties getter. FromXml unpacks it through the setter.
            EventXmlParseHelper.WriteAttribute(writer, "Properties", (int) this.EventInfoProperties, -1);
            EventXmlParseHelper.WriteAttribute(writer, "ReceiveTime", _receiveDate, default(DateTimeOffset));
            EventXmlParseHelper.WriteAttribute(writer, "AlertId", _alertId, default(Guid));

            EventXmlParseHelper.WriteAttribute(writer, "PatientId", _patientUniqueId, "");
            EventXmlParseHelper.WriteAttribute(writer, "StayId", _stayId, "");
            EventXmlParseHelper.WriteAttribute(writer, "SourcePatientId", _sourcePatientId, "");

            // Guid.ToString gives the hyphenated form that new Guid in FromXml parses back.
            writer.WriteElementString("EventId", _eventId.ToString());
            writer.WriteElementString("Header", _header);
            writer.WriteElementString("Text", _text);

            // The MinValue sentinel becomes an empty element, which FromXml skips, so the field
            // stays at MinValue after a round trip.
            string eventTimeString = _eventTime != DateTimeOffset.MinValue
                                         ? _eventTime.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture)
                                         : string.Empty;
            writer.WriteElementString("DateTime", eventTimeString);
            writer.WriteElementString("Severity", ((short)_severity).ToString());

            writer.WriteElementString("Priority", _priority.ToString());
            writer.WriteElementString("Kind", ((short)_kind).ToString());
            writer.WriteElementString("SubtypeId", _subtypeId.ToString());
            writer.WriteElementString("Source", _source.ToString());
            writer.WriteElementString("Code", _code.ToString());

            if (isVersion3)
            {
                // In this form the text lives in attributes and each alias is an A element.
                // FromXml recognises this form by HasAttributes, and WriteAttributeString writes
                // the attributes even when they are empty, so a version above 3.1 always reads
                // back through the aliases branch.
                writer.WriteStartElement("Location");
                writer.WriteAttributeString("Label", _location);
                writer.WriteAttributeString("MobileLabel", _mobileLocation);
                writer.WriteStartElement("Aliases");
                foreach (string locationAlias in _locationAliases)
                {
                    writer.WriteElementString("A", locationAlias);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                // Text-only form for 3.1 and below. Aliases and MobileLocation are not written, so
                // after a round trip at that version they are empty on the reading side.
                writer.WriteElementString("Location", _location);
            }

            if (isVersion3)
            {
                // Zone and Institution follow the same two forms as Location, using a Name
                // attribute in place of Label.
                writer.WriteStartElement("Zone");
                writer.WriteAttributeString("Name", _zone);
                writer.WriteStartElement("Aliases");
                foreach (string zoneAlias in _zoneAliases)
                {
                    writer.WriteElementString("A", zoneAlias);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteElementString("Zone", _zone);
            }

            if (isVersion3)
            {
                writer.WriteStartElement("Institution");
                writer.WriteAttributeString("Name", _institution);
                writer.WriteStartElement("Aliases");
                foreach (string institutionAlias in _institutionAliases)
                {
                    writer.WriteElementString("A", institutionAlias);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteElementString("Institution", _institution);
            }

            writer.WriteElementString("PatientDisplayName", _patientDisplayName);           
            // Booleans go out as 1 or 0, which the Convert.ToInt16 path in FromXml reads back.
            writer.WriteElementString("AllowDelay", Convert.ToUInt16(_allowDelay).ToString());
            writer.WriteElementString("ReminderType", ((short) _reminderType).ToString());
            writer.WriteElementString("ShouldReportOnly", Convert.ToUInt16(_shouldReportOnly).ToString());

            // Groups the device and operator strings; FromXml reads these children by name, so
            // their order here is free.
            writer.WriteStartElement("Origin");
            writer.WriteElementString("Product", _product);
            writer.WriteElementString("Vendor", _vendor);
            writer.WriteElementString("DeviceInternalName", _deviceInternalName);
            writer.WriteElementString("DeviceDisplayName", _deviceDisplayName);
            writer.WriteElementString("Operator", _operator);
            writer.WriteEndElement();

            writer.WriteStartElement("PatientIds");

            // Each patient id is written with its numeric Type attribute only in the full form. In
            // the log form the element stays empty, and on read an empty PatientIds adds nothing.
            if (includeImagesAndPatientInfo)
            {
                foreach (KeyValuePair<EventPatientIdentifiers, string> patientIdPair in _patientIds)
                {
                    writer.WriteStartElement("Id");
                    writer.WriteAttributeString("Type", ((short)patientIdPair.Key).ToString());
                    writer.WriteString(patientIdPair.Value);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();

            writer.WriteStartElement("EventDetails");

            writer.WriteElementString("AdditionalText", _additionalText);

            // The Numerics wrapper is written even with no entries; ReadNumericDetails handles an
            // empty element.
            writer.WriteStartElement("Numerics");
            WriteNumerics(writer);
            writer.WriteEndElement();

            if (includeImagesAndPatientInfo)
            {
                writer.WriteStartElement("Images");
                WriteImages(writer);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("Actions");
            // One Action element per dictionary entry, with the key as its numeric Type;
            // ReadEventDetails needs that attribute to rebuild the key.
            foreach (KeyValuePair<EventActions, string> actionPair in _actions)
            {
                writer.WriteStartElement("Action");
                writer.WriteAttributeString("Type", ((short)actionPair.Key).ToString());
                writer.WriteString(actionPair.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();

            // Loops goes in an attribute and the ringtone Guid is the element text. FromXml reads
            // them in that order, because reading the content moves the reader off the attributes.
            writer.WriteStartElement("Ringtone");
            writer.WriteAttributeString("Loops", _ringtoneLoops.ToString());
            writer.WriteString(_eventRingtoneId.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("VibrateDuration", _vibrateDuration.ToString());
            // Closes the Event element opened at the start of this method.
            writer.WriteEndElement();
        }
        #endregion

        #region Public Properties

        #region Id
        /// <summary>
        /// Changing this before calling ToXml switches the output between the aliases form and the
        /// plain text form of Location, Zone and Institution.
        /// </summary>
        public double Version
        {
            get { return _version; }
            set { _version = value; }
        }


        /// <summary>
        /// EventId for every Event.
        /// </summary>
        public Guid EventId
        {
            get { return _eventId; }
            set { _eventId = value; }
        }

        /// <summary>
        /// Shared AlertId for one event and all its updates.
        /// </summary>
        public Guid AlertId
        {
            get { return _alertId; }
            set { _alertId = value; }
        }

        /// <summary>
        /// Creation event sequence ID.
        /// </summary>
        public long SequenceId
        {
            get { return _sequenceId; }
            set { _sequenceId = value; }
        }

        /// <summary>
        /// Sequence ID of the latest event update.
        /// </summary>
        public long LastUpdateSequenceId
        {
            get { return _lastUpdateSequenceId; }
            set { _lastUpdateSequenceId = value; }
        }
        #endregion

        #region Event information
        public string Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
		/// Time local to patient location.
		/// </summary>
		/// <value>The event time.</value>
        public DateTimeOffset EventTime
        {
            get { return _eventTime; }
            set { _eventTime = value; }
        }

        /// <summary>
        /// Age of event, changes when event arrives on all HP DBs, possibly not the same.
        /// </summary>
        public DateTimeOffset ReceiveDate
        {
            get { return _receiveDate; }
            set { _receiveDate = value; }
        }

        public EventSeverities Severity
        {
            get { return _severity; }
            set { _severity = value; }
        }

        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
            }
        }
        public EventKinds Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public ushort Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public ushort Code
        {
            get { return _code; }
            set { _code = value; }
        }
        #endregion

        #region Location information
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string MobileLocation
        {
            get { return _mobileLocation; }
            set { _mobileLocation = value; }
        }
        
        public List<string> LocationAliases
        {
            get { return _locationAliases; }
            set { _locationAliases = value; }
        }

        public string Zone
        {
            get { return _zone; }
            set { _zone = value; }
        }

        public List<string> ZoneAliases
        {
            get { return _zoneAliases; }
            set { _zoneAliases = value; }
        }

        public string Institution
        {
            get { return _institution; }
            set { _institution = value; }
        }

        public List<string> InstitutionAliases
        {
            get { return _institutionAliases; }
            set { _institutionAliases = value; }
        }
        #endregion

        #region Identification and Origin
        public uint SubtypeId
        {
            get { return _subtypeId; }
            set { _subtypeId = value; }
        }        

        public bool AllowDelay
        {
            get { return _allowDelay; }
            set { _allowDelay = value; }
        }

        public string Product
        {
            get { return _product; }
            set { _product = value; }
        }

        public string Vendor
        {
            get { return _vendor; }
            set { _vendor = value; }
        }

        /// <summary>
        /// Value comes from device, only used in ED Setup.
        /// </summary>
        public string DeviceInternalName
        {
            get { return _deviceInternalName; }
            set { _deviceInternalName = value; }
        }

        /// <summary>
        /// Name from ED Setup, fallback to device.
        /// </summary>
        public string DeviceDisplayName
        {
            get { return _deviceDisplayName; }
            set { _deviceDisplayName = value; }
        }

        public string Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }
        #endregion       

        #region Event Details
        public string AdditionalText
        {
            get { return _additionalText; }
            set { _additionalText = value; }
        }

        /// <summary>
        /// The setter replaces the list object; later FromXml calls append to whatever list is set
        /// here.
        /// </summary>
        public EventNumericList Numerics
        {
            get { return _numerics; }
            set { _numerics = value; }
        }

        public EventImageList Images
        {
            get { return _images; }
            set { _images = value; }
        }

        /// <summary>
        /// Actions are stateful responses that can be delivered with the event (usually the alarm response).
        /// </summary>
        public EventActionToValueDictionary Actions
        {
            // The dictionary is created once with the object; callers change it in place through
            // its indexer.
            get
            {
                return _actions;
            }
        }
      
        #endregion

        #region Patient information
        /// <summary>
        /// Patient IDs are Patient Unique Identifiers such as MR Number, Social Security Number, Insurance Number
        /// or Local Number (e.g. in the patient ward). For the current on2 implementation, patient IDs are transferred
        /// for the Hourly report, but not for the event.
        /// </summary>
        public EventPatientIdsToValueDictionary PatientIds
        {
            get { return _patientIds; }
            set { _patientIds = value; }
        }

        public string PatientDisplayName
        {
            get { return _patientDisplayName; }
            set { _patientDisplayName = value; }
        }

        /// <summary>
        /// Exists once we have the patientUniqueId (mrn) and the patient demographic.
        /// </summary>
        public string PatientUniqueId
        {
            get { return _patientUniqueId; }
            set { _patientUniqueId = value; }
        }

        /// <summary>
        /// Exists once we have the patientUniqueId (mrn) and the patient demographic.
        /// </summary>
        public string StayId
        {
            get { return _stayId; }
            set { _stayId = value; }
        }

        /// <summary>
        /// Not available in 2.0.
        /// </summary>
        public string SourcePatientId
        {
            get
            {
                return _sourcePatientId;
            }
            set
            {
                _sourcePatientId = value;
            }
        }
        #endregion

        #region Ringtones and Vibration
        /// <summary>
        /// Ringtone for this event, when already resolved.
        /// (NV_EVENT_TONE_INDEX)
        /// </summary>
        public Guid EventRingtoneId
        {
            get { return _eventRingtoneId;  }
            set { _eventRingtoneId = value; }
        }

        public short RingtoneLoops
        {
            get { return _ringtoneLoops; }
            set { _ringtoneLoops = value; }
        }

        public int VibrateDuration
        {
            get { return _vibrateDuration; }
            set { _vibrateDuration = value; }
        }
        #endregion

        /// <summary>
        /// (NV_EVENT_CURRENT_EVENT)
        /// </summary>
        public bool IsCurrentEvent
        {
            get { return _isCurrentEvent; }
            set { _isCurrentEvent = value; }
        }

        public bool IsActiveEvent
        {
            get { return _isActiveEvent; }
            set { _isActiveEvent = value; }
        }

        public bool CanEscalate
        {
            get { return _canEscalate; }
            set { _canEscalate = value; }
        }

        public bool IsEnded
        {
            get { return _isEnded; }
            set { _isEnded = value; }
        }

        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        /// <summary>
        /// Denotes whether the system has received all event properties.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                _isComplete = value;
            }
        }

        public bool IsReviewOnly
        {
            get { return _isReviewOnly; }
            set { _isReviewOnly = value; }
        }

        public bool ShouldReportOnly
        {
            get { return _shouldReportOnly; }
            set { _shouldReportOnly = value; }
        }

        public ReminderTypes ReminderType
        {
            get
            {
                return _reminderType;
            }
            set
            {
                _reminderType = value;
            }
        }
        #endregion

        /// <summary>
        /// Each event built this way gets a new random EventId. Two new instances are therefore not
        /// Equal unless an EventId is copied over or read from XML.
        /// </summary>
        public EventInfo()
            : this(Guid.NewGuid())
        {
        }

        /// <summary>
        /// Only EventId is set here; every other field keeps its initializer, such as Version 4.3,
        /// Priority 1 and one ringtone loop.
        /// </summary>
        public EventInfo(Guid id)
        {
            _eventId = id;
        }

        #region Object handling

        public override string ToString()
        {
            // Shows only EventId and Text, so two objects with the same output can still differ in
            // every other field.
            return string.Format("Event Id={0}, Text={1}", _eventId, _text);
        }

        /// <summary>
        /// Uses EventId only, matching Equals. Because EventId has a setter, changing it while the
        /// object is a key in a hash-based collection makes the entry impossible to find.
        /// </summary>
        public override int GetHashCode()
        {
            return _eventId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so an instance of a derived class never equals
            // an EventInfo, even with the same EventId.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            EventInfo other = (EventInfo)obj;

            // Only EventId counts. Two objects that differ in text, severity or flags but share an
            // id are equal, so an update carrying the same EventId matches the earlier copy.
            return (_eventId == other.EventId);
        }
        #endregion

        #region IEventMessage Members

        public EventMessages Type
        {
            get
            {
                // Always Event for this class, so a reader can dispatch messages on this value.
                return EventMessages.Event;
            }
        }

        /// <summary>
        /// Id to identify the interaction pair: from event-source A, with a request-response pattern.
        /// Any request needs to contain a RequestId, and the response needs to contain the same (but
        /// not necessarilly the same *type* of) RequestId.
        /// </summary>
        public string RequestId
        {
            get { return _requestId; }
            set { _requestId = value; }
        }

        /// <summary>
        /// The getter always returns an empty string and the setter discards its value.
        /// </summary>
        public string SessionKey
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns true for every instance; no field affects it.
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Full event without patient id entries or images; see the private ToXml for what still
        /// goes out.
        /// </summary>
        public void ToLogXml(XmlWriter writer)
        {
            this.ToXml(writer, false);
        }

        public void ToXml(XmlWriter writer)
        {
            this.ToXml(writer, true);
        }

        /// <summary>
        /// Reads one Event element into this object. Fields whose elements are absent or empty
        /// mostly keep their current values, so reading into a new instance leaves the initializer
        /// defaults. The reader must be at or before the Event start tag, and it ends after the
        /// Event end tag.
        /// </summary>
        public virtual void FromXml(XmlReader reader)
        {
            // Skips a declaration, whitespace or comments to reach the Event element, so the
            // attribute reads below see its attributes.
            reader.MoveToContent();
            _requestId = EventXmlParseHelper.GetStringAttribute(reader, "RequestId", "");
            _sequenceId = EventXmlParseHelper.GetLongAttribute(reader, "SeqId", -1);
            _lastUpdateSequenceId = EventXmlParseHelper.GetLongAttribute(reader, "LastSeqId", -1);
            // -1 means the attribute is absent, and the four flags then keep their current values.
            // Any other integer overwrites all four flags through the EventInfoProperties setter.
            int properties = EventXmlParseHelper.GetIntAttribute(reader, "Properties", -1);
            if(properties != -1)
            {
                EventInfoProperties = (EventInfoProperties) properties;
            }
            _receiveDate = EventXmlParseHelper.GetDateAttribute(reader, "ReceiveTime", DateTimeOffset.UtcNow);
            _alertId = EventXmlParseHelper.GetGuidAttribute(reader, "AlertId", default(Guid));
            _patientUniqueId = EventXmlParseHelper.GetStringAttribute(reader, "PatientId", "");
            _stayId = EventXmlParseHelper.GetStringAttribute(reader, "StayId", "");
            _sourcePatientId = EventXmlParseHelper.GetStringAttribute(reader, "SourcePatientId", "");
            // Throws when the current element is not named Event; otherwise it moves to the first
            // child.
            reader.ReadStartElement("Event");

            // Each case must consume its whole element; Skip handles unknown names and whitespace
            // nodes, whose Name is empty.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                string name = reader.Name;
                switch (name)
                {
                    case "EventId":
                        // new Guid throws FormatException on empty or malformed text, so this
                        // element must carry a valid id when present.
                        _eventId = new Guid(reader.ReadElementContentAsString());
                        break;

                    case "Header":
                        _header = reader.ReadElementContentAsString();
                        break;

                    case "Text":
                        _text = reader.ReadElementContentAsString();
                        break;

                    case "DateTime":
                        string etStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(etStr))
                        {
                            break;
                        }
                        // Parses with the exact pattern ToXml writes; any other layout throws and
                        // aborts the read.
                        _eventTime = DateTimeOffset.ParseExact(etStr, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                        break;

                    case "Severity":
                        string sevStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(sevStr))
                        {
                            break;
                        }
                        _severity = (EventSeverities)short.Parse(sevStr);
                        break;

                    case "Priority":
                        string priStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(priStr))
                        {
                            break;
                        }
                        _priority = int.Parse(priStr);
                        break;

                    case "Kind":
                        string kindStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(kindStr))
                        {
                            break;
                        }
                        _kind = (EventKinds) short.Parse(kindStr);
                        break;

                    case "SubtypeId":
                        string subStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(subStr))
                        {
                            break;
                        }
                        _subtypeId = uint.Parse(subStr);
                        break;

                    case "Source":
                        string srcStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(srcStr))
                        {
                            break;
                        }
                        _source = ushort.Parse(srcStr);
                        break;

                    case "Code":
                        string code = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(code))
                        {
                            break;
                        }
                        _code = ushort.Parse(code);
                        break;

                    case "Location":
                        // The two shapes are told apart by attributes, not by the v attribute. A
                        // plain text Location, as written for 3.1, has none, while the 4.3 form
                        // always has Label and MobileLabel.
                        if (reader.HasAttributes == false)
                        {
                            _location = reader.ReadElementContentAsString() ?? string.Empty;
                            break;
                        }

                        // GetAttribute returns null for a missing attribute, which becomes an
                        // empty string here.
                        _location = reader.GetAttribute("Label") ?? string.Empty;
                        _mobileLocation = reader.GetAttribute("MobileLabel") ?? string.Empty;

                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("Location");

                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Only an Aliases child is read; any other child is skipped, so
                                // the loop always reaches the Location end tag.
                                if (reader.Name == "Aliases")
                                {
                                    _locationAliases = ReadAliases(reader);
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                        }

                        // Steps past the Location end tag or an empty <Location .../>, leaving the
                        // reader on the next sibling.
                        reader.Read();
                        break;

                    case "Zone":
                        // Same two-shape handling as Location, but with a Name attribute and no
                        // mobile label.
                        if (reader.HasAttributes == false)
                        {
                            _zone = reader.ReadElementContentAsString() ?? string.Empty;
                            break;
                        }
                        _zone = reader.GetAttribute("Name") ?? string.Empty;

                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("Zone");

                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                if (reader.Name == "Aliases")
                                {
                                    _zoneAliases = ReadAliases(reader);
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                        }

                        reader.Read();
                        break;

                    case "Institution":
                        // Same handling as Zone.
                        if (reader.HasAttributes == false)
                        {
                            _institution = reader.ReadElementContentAsString() ?? string.Empty;  
                            break;
                        }
                        _institution = reader.GetAttribute("Name") ?? string.Empty;

                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("Institution");

                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                if (reader.Name == "Aliases")
                                {
                                    _institutionAliases = ReadAliases(reader);
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                        }

                        reader.Read();
                        break;

                    case "PatientDisplayName":
                        string pdnStr = reader.ReadElementContentAsString();
                        // An empty element keeps the previous display name. Header and Text, by
                        // contrast, are overwritten with an empty string.
                        if (string.IsNullOrEmpty(pdnStr))
                        {
                            break;
                        }
                        _patientDisplayName = pdnStr;
                        break;

                    case "AllowDelay":
                        string adStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(adStr))
                        {
                            break;
                        }
                        // For example, "1" gives true, "0" gives false and "5" gives true, while
                        // text such as "yes" makes Convert.ToInt16 throw FormatException.
                        _allowDelay = Convert.ToBoolean(Convert.ToInt16(adStr));
                        break;

                    case "ShouldReportOnly":
                        string srStr = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(srStr))
                        {
                            break;
                        }
                        _shouldReportOnly = Convert.ToBoolean(Convert.ToInt16(srStr));
                        break;

                    case "Origin":
                        if (!reader.IsEmptyElement)
                        {
                            // Children are matched by name and unknown ones skipped, so a missing
                            // Origin field keeps its current value.
                            reader.ReadStartElement("Origin");

                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                switch (reader.Name)
                                {
                                    case "Product":
                                        _product = reader.ReadElementContentAsString();
                                        break;

                                    case "Vendor":
                                        _vendor = reader.ReadElementContentAsString();
                                        break;

                                    case "DeviceInternalName":
                                        _deviceInternalName = reader.ReadElementContentAsString();
                                        break;

                                    case "DeviceDisplayName":
                                        _deviceDisplayName = reader.ReadElementContentAsString();
                                        break;

                                    case "Operator":
                                        _operator = reader.ReadElementContentAsString();
                                        break;

                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }
                        }

                        reader.Read();
                        break;

                    case "PatientIds":
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("PatientIds");

                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                if (reader.Name == "Id")
                                {
                                    // Each Id needs a numeric Type attribute, because short.Parse
                                    // throws on a missing or non-numeric value. Assigning through
                                    // the indexer keeps the last value for a repeated Type.
                                    EventPatientIdentifiers patientIdType = (EventPatientIdentifiers)short.Parse(reader.GetAttribute("Type"));
                                    _patientIds[patientIdType] = reader.ReadElementContentAsString();
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                        }

                        reader.Read();
                        break;

                    case "Ringtone":
                        // Loops must be read before ReadElementContentAsString, which moves the
                        // reader past the element and its attributes.
                        string loopAttribute = reader.GetAttribute("Loops");
                        if (!string.IsNullOrEmpty(loopAttribute))
                        {
                            _ringtoneLoops = short.Parse(loopAttribute);
                        }
                        string ringTone = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(ringTone))
                        {
                            break;
                        }
                        // A non-empty value must be a valid Guid; otherwise new Guid throws and
                        // the read stops.
                        _eventRingtoneId = new Guid(ringTone);
                        break;

                    case "VibrateDuration":
                        string vbuzz = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(vbuzz))
                        {
                            break;
                        }
                        _vibrateDuration = int.Parse(vbuzz);
                        break;

                    case "ReminderType":
                        string rst = reader.ReadElementContentAsString();
                        if (string.IsNullOrEmpty(rst))
                        {
                            break;
                        }
                        _reminderType = (ReminderTypes)short.Parse(rst);
                        break;

                    case "EventDetails":
                        // ReadEventDetails consumes the whole EventDetails element, including the
                        // Numerics, Images and Actions inside it.
                        ReadEventDetails(reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }

            }
            // Consumes the Event end tag, so a caller reading a sequence of events sees the next
            // one.
            reader.ReadEndElement();
        }
        #endregion

        /// <summary>
        /// Reads one Aliases element with the reader positioned on it. The text of every child
        /// element is collected in document order, whatever the child's name. The final Read steps
        /// past the end tag or the empty &lt;Aliases/&gt;, and an empty element gives an empty
        /// list, never null.
        /// </summary>
        public static List<string> ReadAliases(XmlReader reader)
        {
            List<string> locationAliases = new List<string>();

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("Aliases");

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    locationAliases.Add(reader.ReadElementContentAsString());
                }
            }
            reader.Read();
            return locationAliases;
        }

        /// <summary>
        /// Same steps as ReadAliases, but fills an EventLocationAliasList; FromXml itself uses
        /// ReadAliases for all three alias lists.
        /// </summary>
        public static EventLocationAliasList ReadLocationAliases(XmlReader reader)
        {
            EventLocationAliasList locationAliases = new EventLocationAliasList();

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("Aliases");

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    locationAliases.Add(reader.ReadElementContentAsString());
                }
            }
            reader.Read();
            return locationAliases;
        }

        #region Convenience Accessors
        /// <summary>
        /// The bed label shown for the event: MobileLocation, or Location when there is none.
        /// </summary>
        public string GetDisplayBedLabel()
        {
            // Non-empty MobileLocation wins. With MobileLocation "" and Location "Bed 4", the
            // result is "Bed 4"; with MobileLocation "B4", it is "B4".
            return string.IsNullOrEmpty(_mobileLocation) ? _location : _mobileLocation;
        }

        public EventInfoProperties EventInfoProperties
        {
            get
            {
                // Builds the flags from four fields. With the field defaults, active, current and
                // escalate true and ended false, the result is IsActive | IsCurrent | CanEscalate.
                EventInfoProperties flags = EventInfoProperties.None;
                if(_isActiveEvent)
                {
                    flags |= EventInfoProperties.IsActive;
                }
                if(_isCurrentEvent)
                {
                    flags |= EventInfoProperties.IsCurrent;
                }
                if(_canEscalate)
                {
                    flags |= EventInfoProperties.CanEscalate;
                }
                if(_isEnded)
                {
                    flags |= EventInfoProperties.IsEnded;
                }
                return flags;
            }
            set
            {
                // Overwrites all four fields at once, so any flag missing from the value turns its
                // field false. A value of just IsEnded leaves the event inactive, not current and
                // unable to escalate.
                _isActiveEvent = value.HasFlag( EventInfoProperties.IsActive );
                _isCurrentEvent = value.HasFlag(EventInfoProperties.IsCurrent);
                _canEscalate = value.HasFlag(EventInfoProperties.CanEscalate);
                _isEnded = value.HasFlag(EventInfoProperties.IsEnded);
            }
        }

        /// <summary>
        /// Not part of the XML or of EventInfoProperties, so it is kept only in this object.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                _isDeleted = value;
            }
        }
        #endregion
    }
}
