/*
 * Represents a generic request and converts it to and from a single XML element that holds all its
 * data in attributes. The request carries a type, an institution, a zone, a location, a timestamp,
 * a Guid and a numeric id. ToXml and FromXml both go through EventXmlParseHelper, and for each
 * attribute they pass the same value that initializes the matching field. No child elements are
 * written or read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GenericRequest : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;
        /// <summary>
        /// Unknown, DateTimeOffset.MinValue, Guid.Empty and -1 serve as the "not set" values. Each
        /// one is also the value handed to the helper for its attribute in both ToXml and FromXml.
        /// </summary>
        private GenericRequestTypes _requestType = GenericRequestTypes.Unknown;
        private string _institution = string.Empty;
        private string _zone = string.Empty;
        private string _location = string.Empty;
        private DateTimeOffset _dateTime = DateTimeOffset.MinValue;
        private Guid _id = Guid.Empty;
        private long _numericId = -1L;

        public GenericRequest()
        {
        }

        public GenericRequest(string requestId, GenericRequestTypes requestType)
        {
            _requestId = requestId;
            _requestType = requestType;
        }

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.GenericRequest;

        public string RequestId => _requestId;

        public string SessionKey
        {
            get => _sessionKey;
            set => _sessionKey = value;
        }

        public bool IsEncrypted => true;
        
        public GenericRequestTypes RequestType
        {
            get => _requestType;
            set => _requestType = value;
        }

        public string Institution
        {
            get => _institution;
            set => _institution = value;
        }

        public string Zone
        {
            get => _zone;
            set => _zone = value;
        }

        public string Location
        {
            get => _location;
            set => _location = value;
        }

        public DateTimeOffset DateTime
        {
            get => _dateTime;
            set => _dateTime = value;
        }

        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        public long NumericId
        {
            get => _numericId;
            set => _numericId = value;
        }

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("GenericRequest");
           
            EventXmlParseHelper.WriteAttribute(writer, "v", Version.ToString("F1", CultureInfo.InvariantCulture), string.Empty);
            EventXmlParseHelper.WriteAttribute(writer, "RequestId", _requestId, string.Empty);
            EventXmlParseHelper.WriteAttribute(writer, "SessionKey", _sessionKey, string.Empty);

            // The request type travels as its integer value with -1 as the paired default, and
            // FromXml casts the parsed int back to GenericRequestTypes.
            EventXmlParseHelper.WriteAttribute(writer, "Type", (int)_requestType, -1);

            EventXmlParseHelper.WriteAttribute(writer, "Institution", _institution, string.Empty);
            EventXmlParseHelper.WriteAttribute(writer, "Zone", _zone, string.Empty);
            // Location is written under the attribute name Bed, and FromXml reads Bed back into
            // _location.
            EventXmlParseHelper.WriteAttribute(writer, "Bed", _location, string.Empty);

            EventXmlParseHelper.WriteAttribute(writer, "DateTime", _dateTime, DateTimeOffset.MinValue);

            EventXmlParseHelper.WriteAttribute(writer, "Id", _id, Guid.Empty);
            // NumericId travels under the attribute name SeqId.
            EventXmlParseHelper.WriteAttribute(writer, "SeqId", _numericId, -1L);

            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            // All values are read as attributes while the reader sits on the start element. The v
            // attribute written by ToXml is not read.
            reader.MoveToContent();

            _requestId = EventXmlParseHelper.GetStringAttribute(reader, "RequestId", string.Empty);
            _sessionKey = EventXmlParseHelper.GetStringAttribute(reader, "SessionKey", string.Empty);
            _requestType = (GenericRequestTypes)EventXmlParseHelper.GetIntAttribute(reader, "Type", -1);

            _institution = EventXmlParseHelper.GetStringAttribute(reader, "Institution", string.Empty);
            _zone = EventXmlParseHelper.GetStringAttribute(reader, "Zone", string.Empty);
            _location = EventXmlParseHelper.GetStringAttribute(reader, "Bed", string.Empty);

            _dateTime = EventXmlParseHelper.GetDateAttribute(reader, "DateTime", DateTimeOffset.MinValue);

            _id = EventXmlParseHelper.GetGuidAttribute(reader, "Id", Guid.Empty);
            _numericId = EventXmlParseHelper.GetLongAttribute(reader, "SeqId", -1L);

            // ToXml writes no content, so the writer emits a self-closing element, and this one
            // Read moves past all of it.
            reader.Read();
        }
        #endregion
    }
}
