/*
 * Carries the answer to a lockdown access request and converts it to and from a
 * LockdownAccessResponse XML element. It holds the echoed request id, a server version, a
 * challenge string and an EventResult. ToXml writes RequestId, ServerVersion, Result and Challenge
 * in that order, and FromXml takes them in any order and skips unknown children. The EventResult
 * becomes a Result element: its attributes hold the numeric code and the optional text, and its
 * content holds the subject. No session key is carried and the message is never encrypted.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventLockdownAccessResponse : IXmlEventMessage
    {
        #region Private Members

        private double _serverVersion;
        private string _requestId = string.Empty;
        private string _challenge = string.Empty;
        /// <summary>
        /// Readonly, so FromXml fills this object's members in place rather than replacing it; only
        /// the constructor can put in a different EventResult.
        /// </summary>
        private readonly EventResult _result = new EventResult();

        #endregion

        #region Constructors

        public EventLockdownAccessResponse()
        {
        }

        public EventLockdownAccessResponse(string requestId, double serverVersion, string challenge, EventResult result)
        {
            _requestId = requestId;
            _serverVersion = serverVersion;
            // The caller's EventResult replaces the default instance, so a later FromXml on this
            // response writes the parsed values into the caller's object.
            _result = result;
            _challenge = challenge;
        }

        #endregion Constructors
        #region Public Properties

        public string Challenge
        {
            get { return _challenge; }
        }

        public double ServerVersion
        {
            get { return _serverVersion; }
        }

        public EventResult Result
        {
            get { return _result; }
        }


        #endregion Public Properties

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.LockdownAccessResponse; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
            set { }
        }

        public bool IsEncrypted
        {
            get { return false; }
        }
        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("LockdownAccessResponse");

            writer.WriteElementString("RequestId", _requestId);            
            writer.WriteElementString("ServerVersion", _serverVersion.ToString("F1", CultureInfo.InvariantCulture));

            writer.WriteStartElement("Result");
            // The enum is written as its integer value, so a code of 2 yields ResultCode="2";
            // FromXml casts it back the same way.
            writer.WriteAttributeString("ResultCode", ((int)_result.Result).ToString());
            // Empty text is left out. FromXml then sets ResultText to an empty string, so null and
            // empty text both come back as empty.
            if (!string.IsNullOrEmpty(_result.ResultText))
            {
                writer.WriteAttributeString("Text", _result.ResultText);
            }
            // The subject becomes the element's text content, which FromXml reads back with
            // ReadElementContentAsString.
            writer.WriteString(_result.ResultSubject);
            writer.WriteEndElement();

            writer.WriteElementString("Challenge", _challenge);
            
            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            reader.ReadStartElement("LockdownAccessResponse");

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "ServerVersion":
                        _serverVersion = double.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
                        break;
                    case "Result":
                        // Attributes must be read while the reader still sits on the Result start
                        // tag, before ReadElementContentAsString moves past it.
                        var resultCode = reader.GetAttribute("ResultCode");
                        // A missing or empty ResultCode leaves the current Result unchanged, and a
                        // non-numeric one makes int.Parse throw.
                        if (!string.IsNullOrEmpty(resultCode))
                        {
                            _result.Result = (EventResults)int.Parse(resultCode);
                        }
                        _result.ResultText = reader.GetAttribute("Text") ?? string.Empty;
                        _result.ResultSubject = reader.ReadElementContentAsString();
                        break;
                    case "Challenge":
                        _challenge = reader.ReadElementContentAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members

    } // end of EventLockdownAccessResponse
} // end of CareEvent.EventCommunication.Model
