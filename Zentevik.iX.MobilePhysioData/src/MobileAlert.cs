namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using Newtonsoft.Json;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile alert.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileAlert
    {
        // Constants
        #region XML constants
        const string AlertElement = "Alert";
        const string CodeElement = "Code";
        const string SourceElement = "Source";
        const string SubtypeIdElement = "SubtypeId";
        const string KindElement = "Kind";
        const string SeverityElement = "Severity";
        const string OnsetTimeElement = "OnsetTime";
        const string AnnounceTimeElement = "AnnounceTime";
        const string IsSilencedElement = "IsSilenced";
        const string IsEndedElement = "IsEnded";
        const string EndTimeElement = "EndTime";
        const string IdElement = "Id";
        const string LabelElement = "Label";
        /// <summary>
        /// Booleans are written as "0" and "1" rather than "true" and "false", in both XML and
        /// JSON.
        /// </summary>
        const string Zero = "0";
        const string One = "1";
        /// <summary>
        /// The format keeps up to seven fractional digits and drops trailing zeros, with the offset
        /// appended; for example 2020-01-02T03:04:05.5+01:00 for half a second past. Invariant
        /// culture is passed at every use so the output does not vary with the device locale.
        /// </summary>
        const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz";
        #endregion

        // Fields
        Guid _id = Guid.Empty;
        ushort _code;
        uint _source;
        uint _subtypeId;
        string _label = string.Empty;
        DateTimeOffset _onsetTime = DateTimeOffset.MinValue;
        DateTimeOffset _announceTime = DateTimeOffset.MinValue;
        DateTimeOffset _endTime = DateTimeOffset.MinValue;
        bool _isSilenced;
        bool _isEnded;
        MobileAlertTypes _severity = MobileAlertTypes.Unknown;
        MobileAlertKinds _kind = MobileAlertKinds.Unknown;
        ulong _sequence;
        ulong _onsetSequence;
        Guid _sourceDeviceId = Guid.Empty;
        /// <summary>
        /// A non-null default lets IsEqual and the serializers work on a new alert; the property
        /// setter can still put null here.
        /// </summary>
        MobileNotableInterval _notableInterval = new MobileNotableInterval();
        /// <summary>
        /// An empty string means nothing is cached yet. GetXml never returns an empty string,
        /// because it always writes at least the Alert element.
        /// </summary>
        string _cachedXml = string.Empty;
        /// <summary>
        /// Guards only _cachedXml. It is a fresh object per instance, but MemberwiseClone copies
        /// the reference, so a shallow copy shares this lock with its source.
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

        #region Properties

        /// <summary>
        /// Gets or sets the unique alert identifier.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets or sets the alert code.
        /// </summary>
        /// <remarks>
        /// only for Kind(Source) (MvbSource | PerPvSource)
        /// </remarks>
        [DataMember]
        [ProtoMember(2)]
        public ushort Code
        {
            get => _code;
            set => _code = value;
        }

        /// <summary>
        /// Gets or sets the code of the generating source.
        /// </summary>
        /// <remarks>
        /// only for Kind(Source) (MvbSource | PerPvSource)
        /// </remarks>
        [DataMember]
        [ProtoMember(3)]
        public uint Source
        {
            get => _source;
            set => _source = value;
        }

        /// <summary>
        /// Gets or sets the subtype of the generating source.
        /// Some sources are associated with a parameter measurement, e.g. ECG.
        /// Then the SubtypeId identifies the parameter.
        /// </summary>
        /// <remarks>
        /// only for Kind(Source) (MvbSource | PerPvSource)
        /// </remarks>
        [DataMember]
        [ProtoMember(4)]
        public uint SubtypeId
        {
            get => _subtypeId;
            set => _subtypeId = value;
        }

        /// <summary>
        /// Gets or sets whether the alert is silenced by a user.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        public bool IsSilenced
        {
            get => _isSilenced;
            set => _isSilenced = value;
        }

        /// <summary>Gets or sets whether the alert is turned off by a user.</summary>
        [DataMember]
        [ProtoMember(6)]
        public bool IsAudioOff { get; set; }

        /// <summary>
        /// Gets or sets whether the alert is ended.
        /// An ended alert stays in the list of alerts until it is silenced.
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        public bool IsEnded
        {
            get => _isEnded;
            set => _isEnded = value;
        }

        /// <summary>
        /// Gets or sets a label for the alert.
        /// An alert may have a label e.g. for the reason text and value that is generating the alert.
        /// </summary>
        [DataMember]
        [ProtoMember(8)]
        public string Label
        {
            get => _label;
            set => _label = value;
        }

        /// <summary>
        /// Gets or sets the alert severity type.
        /// </summary>
        [DataMember]
        [ProtoMember(9)]
        public MobileAlertTypes Severity
        {
            get => _severity;
            set => _severity = value;
        }

        /// <summary>
        /// Gets or sets the alert kind (reason).
        /// </summary>
        [DataMember]
        [ProtoMember(10)]
        public MobileAlertKinds Kind
        {
            get => _kind;
            set => _kind = value;
        }

        /// <summary>
        /// Gets or sets the alert onset time. This is the time when the monitoring device has created the alert.
        /// </summary>
        [DataMember]
        [ProtoMember(11)]
        public DateTimeOffset OnsetTime
        {
            get => _onsetTime;
            set => _onsetTime = value;
        }

        /// <summary>
        /// Gets or sets the alert announce time.
        /// This is the time when the alert was detected by the alert management and will be notified to the receivers.
        /// </summary>
        [DataMember]
        [ProtoMember(12)]
        public DateTimeOffset AnnounceTime
        {
            get => _announceTime;
            set => _announceTime = value;
        }

        /// <summary>
        /// Gets or sets the alert ending time. Only empty (DateTimeOffset.MinValue) for not yet ended alerts.
        /// </summary>
        [DataMember]
        [ProtoMember(13)]
        public DateTimeOffset EndTime
        {
            get => _endTime;
            set => _endTime = value;
        }

        /// <summary>
        /// Gets or sets a reference to the newest Alert Snapshot.
        /// </summary>
        /// <remarks>
        /// If there is no snapshot available, the value shall be the same as the OnsetSequence.
        /// </remarks>
        [DataMember]
        [ProtoMember(14)]
        public ulong Sequence
        {
            get => _sequence;
            set => _sequence = value;
        }

        /// <summary>
        /// Gets or sets a reference to the Alert Snapshot when the Alert occurred.
        /// </summary>
        [DataMember]
        [ProtoMember(15)]
        public ulong OnsetSequence
        {
            get => _onsetSequence;
            set => _onsetSequence = value;
        }

        /// <summary>
        /// Gets or sets the source device id.
        /// </summary>
        [DataMember]
        [ProtoMember(16)]
        public Guid SourceDeviceId
        {
            get => _sourceDeviceId;
            set => _sourceDeviceId = value;
        }

        /// <summary>
        /// Gets or sets a notable interval that is in effect when an alert becomes active.
        /// </summary>
        [DataMember]
        [ProtoMember(17)]
        public MobileNotableInterval NotableInterval
        {
            get => _notableInterval;
            set => _notableInterval = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified mobile alert is equal to current mobile alert.
        /// </summary>
        /// <returns>Returns true if equal.</returns>
        public bool IsEqual(MobileAlert alert)
        {
            // Sequence, OnsetSequence and IsAudioOff are not compared, so alerts that differ only
            // in these count as equal. A null argument or a null Label throws here.
            if (!alert.Id.Equals(Id) || !alert.IsSilenced.Equals(IsSilenced) || !alert.Label.Equals(Label) || !alert.Severity.Equals(Severity)
                || !alert.Kind.Equals(Kind) || !alert.OnsetTime.Equals(OnsetTime) || !alert.AnnounceTime.Equals(AnnounceTime)
                || !alert.Code.Equals(Code) || !alert.Source.Equals(Source) || !alert.SubtypeId.Equals(SubtypeId) || !alert.IsEnded.Equals(IsEnded)
                || !alert.EndTime.Equals(EndTime) || !alert.SourceDeviceId.Equals(SourceDeviceId))
            {
                return false;
            }
            // The intervals are equal only if both are null or both are non-null and IsEqual on
            // them returns true; a null on one side alone makes the alerts unequal.
            if (alert.NotableInterval == null && NotableInterval != null || alert.NotableInterval != null && NotableInterval == null)
            {
                return false;
            }
            if (alert.NotableInterval == null && NotableInterval == null)
            {
                return true;
            }
            return alert.NotableInterval.IsEqual(NotableInterval);
        }

        /// <summary>
        /// Creates a shallow copy of the mobile alert.
        /// </summary>
        /// <returns>Shallow copied mobile alert.</returns>
        public MobileAlert ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares NotableInterval and the lock
            // object with this alert.
            MobileAlert alert = (MobileAlert)MemberwiseClone();
            // Remove the cached xml because it is no longer applicable
            alert._cachedXml = string.Empty;
            return alert;
        }

        /// <summary>
        /// Writes the mobile alert as xml.
        /// </summary>
        /// <param name="settings">The xml writing settings to use.</param>
        public string GetXml(XmlWriterSettings settings)
        {
            StringBuilder sb = new StringBuilder();
            // XmlWriter writes to the builder only on flush or dispose, so sb is read after the
            // using block ends.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement(AlertElement);
                writer.WriteElementString(IdElement, Id.ToString());
                writer.WriteElementString(CodeElement, Code.ToString());
                writer.WriteElementString(SourceElement, Source.ToString());
                writer.WriteElementString(SubtypeIdElement, SubtypeId.ToString());
                writer.WriteElementString(LabelElement, Label);
                // Enums are written as their numeric value, cast through short, not as their
                // names.
                writer.WriteElementString(KindElement, ((short)Kind).ToString());
                writer.WriteElementString(SeverityElement, ((short)Severity).ToString());
                // A not-yet-set time is written as DateTimeOffset.MinValue in the same format, not
                // left out.
                writer.WriteElementString(OnsetTimeElement, OnsetTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                writer.WriteElementString(AnnounceTimeElement, AnnounceTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                writer.WriteElementString(IsSilencedElement, IsSilenced ? One : Zero);
                writer.WriteElementString(IsEndedElement, IsEnded ? One : Zero);
                writer.WriteElementString(EndTimeElement, EndTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            // Sequence, OnsetSequence, SourceDeviceId, IsAudioOff and NotableInterval are not
            // written.
            return sb.ToString();
        }

        /// <summary>
        /// Writes the mobile alert as json.
        /// </summary>
        public string ToJson()
        {
            // Every value is written as a JSON string, numbers included, so the field text matches
            // the XML output.
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);

            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                writer.WriteStartObject();
                writer.WritePropertyName(IdElement);
                writer.WriteValue(Id.ToString());
                writer.WritePropertyName(CodeElement);
                writer.WriteValue(Code.ToString());
                writer.WritePropertyName(SourceElement);
                writer.WriteValue(Source.ToString());
                writer.WritePropertyName(SubtypeIdElement);
                writer.WriteValue(SubtypeId.ToString());
                writer.WritePropertyName(LabelElement);
                // Throws if Label is null; GetXml does not call ToString on Label.
                writer.WriteValue(Label.ToString());
                writer.WritePropertyName(KindElement);
                writer.WriteValue(((short)Kind).ToString());
                writer.WritePropertyName(SeverityElement);
                writer.WriteValue(((short)Severity).ToString());
                writer.WritePropertyName(OnsetTimeElement);
                writer.WriteValue(OnsetTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                writer.WritePropertyName(AnnounceTimeElement);
                writer.WriteValue(AnnounceTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                writer.WritePropertyName(IsSilencedElement);
                writer.WriteValue(IsSilenced ? One : Zero);
                writer.WritePropertyName(IsEndedElement);
                writer.WriteValue(IsEnded ? One : Zero);
                writer.WritePropertyName(EndTimeElement);
                writer.WriteValue(EndTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                writer.WriteEndObject();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the cached xml of the mobile alert, creating it when not yet available.
        /// </summary>
        public string GetCachedXml(XmlWriterSettings settings)
        {
            // The XML is built once and then reused. Later property changes do not show up here
            // until the cache is cleared, and settings passed on later calls are ignored.
            lock (_lock)
            {
                if (string.IsNullOrEmpty(_cachedXml))
                {
                    _cachedXml = GetXml(settings);
                }
                return _cachedXml;
            }
        }

        #endregion
    }
}
