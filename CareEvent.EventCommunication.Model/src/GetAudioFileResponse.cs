/*
 * Returns a ringtone together with the request id and an EventResult, and converts the reply to
 * and from XML. The ringtone carries an id, a name and its raw data as text. ToXml always writes a
 * Ringtone element, left empty when no ringtone is set, and FromXml rebuilds an EventRingtone from
 * that element's attributes and text. FromXml matches children by name, and a missing child leaves
 * its field unchanged. The Result element is read into the EventResult already held rather than
 * into a new one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetAudioFileResponse : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        /// <summary>
        /// Replaceable through the setter, and FromXml writes into whichever instance is held here
        /// when it runs.
        /// </summary>
        private EventResult _result = new EventResult();
        /// <summary>
        /// Null until it is set or read. A null ringtone is written as an empty Ringtone element.
        /// </summary>
        private EventRingtone _ringtone;

        public GetAudioFileResponse()
        { }

        public GetAudioFileResponse(string requestId)
        {
            _requestId = requestId;
        }

        public EventRingtone Ringtone
        {
            get => _ringtone;
            set => _ringtone = value;
        }

        public EventResult Result
        {
            get => _result;
            set => _result = value;
        }

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.GetAudioFileResponse;

        public string RequestId => _requestId;

        public string SessionKey
        {
            get => string.Empty;
            set { }
        }

        public bool IsEncrypted => false;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("GetAudioFileResponse");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);

            writer.WriteStartElement("Result");
            writer.WriteAttributeString("ResultCode", ((int)_result.Result).ToString());
            if (!string.IsNullOrEmpty(_result.ResultText))
            {
                writer.WriteAttributeString("Text", _result.ResultText);
            }
            writer.WriteString(_result.ResultSubject);
            writer.WriteEndElement();

            writer.WriteStartElement("Ringtone");
            // With a null ringtone the element gets no attributes and no text, which is the form
            // FromXml recognizes and skips.
            if (_ringtone != null)
            {
                writer.WriteAttributeString("Id", _ringtone.Id.ToString());
                writer.WriteAttributeString("Name", _ringtone.Name);
                // RawData goes out as escaped text content, and FromXml reads it back as one
                // string with ReadElementString.
                writer.WriteString(_ringtone.RawData);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement("GetAudioFileResponse");
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                string resultCode;
                Guid ringtoneid;
                string ringtoneName;
                string ringtoneData;
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "Result":
                        resultCode = reader.GetAttribute("ResultCode");
                        if (!string.IsNullOrEmpty(resultCode))
                        {
                            _result.Result = (EventResults)int.Parse(resultCode);
                        }

                        _result.ResultText = reader.GetAttribute("Text") ?? string.Empty;
                        _result.ResultSubject = reader.ReadElementContentAsString();
                        break;
                    case "Ringtone":
                        // An empty element without attributes is the null-ringtone form, so it is
                        // consumed and _ringtone keeps its current value. Any other Ringtone
                        // element builds a new EventRingtone.
                        if (reader.IsEmptyElement && !reader.HasAttributes)
                        { reader.ReadElementString("Ringtone"); break; }
                        string sTemp = reader.GetAttribute("Id");
                        ringtoneid = Guid.Empty;
                        // A missing Id yields Guid.Empty and a missing Name an empty string, so a
                        // Ringtone element with only some attributes still builds an
                        // EventRingtone.
                        if (!string.IsNullOrEmpty(sTemp))
                        {
                            ringtoneid = new Guid(reader.GetAttribute("Id"));
                        }
                        ringtoneName = reader.GetAttribute("Name") ?? string.Empty;
                        // ReadElementString returns the text and moves past the end tag. It throws
                        // if the element holds child elements.
                        ringtoneData = reader.ReadElementString("Ringtone");

                        _ringtone = new EventRingtone(ringtoneid, ringtoneName, ringtoneData);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }
        #endregion
    }
}
