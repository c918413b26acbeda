/*
 * Carries a lockdown access request with a request id, vendor name and client version, and
 * converts it to and from a LockdownAccessRequest XML element. ToXml writes the three child
 * elements in a fixed order. FromXml accepts them in any order, skips unknown children, and keeps
 * the previous field value for any child that is missing. The message carries no session key and
 * is never encrypted, so any value assigned to SessionKey is dropped.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventLockdownAccessRequest : IXmlEventMessage
    {
        #region Private Members

        private double _clientVersion;
        private string _requestId = string.Empty;
        private string _vendorName = string.Empty;

        #endregion

        #region Constructors

        public EventLockdownAccessRequest()
        {
        }

        public EventLockdownAccessRequest(string requestId, string vendorName, double clientVersion)
        {
            _requestId = requestId;
            _vendorName = vendorName;
            _clientVersion = clientVersion;
        }

        #endregion Constructors

        #region Public Properties

        public string VendorName
        {
            get { return _vendorName; }
        }

        public double ClientVersion
        {
            get { return _clientVersion; }
        }

        #endregion Public Properties

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.LockdownAccessRequest; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
            // The setter drops the value, so the getter always returns an empty string.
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
            writer.WriteStartElement("LockdownAccessRequest");

            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("VendorName", _vendorName);
            
            // F1 with invariant culture always uses a dot and one decimal, so a version of 3.14 is
            // written as "3.1" and is read back by FromXml as 3.1.
            writer.WriteElementString("ClientVersion", _clientVersion.ToString("F1", CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            // Moves past a declaration, comments or whitespace to the first content node so that
            // ReadStartElement lands on the root.
            reader.MoveToContent();

            reader.ReadStartElement("LockdownAccessRequest");

            // Each branch advances the reader past one element or node, which is what lets the
            // loop reach the closing tag; the default Skip also steps over whitespace and unknown
            // children.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "VendorName":
                        _vendorName = reader.ReadElementContentAsString();
                        break;
                    case "ClientVersion":
                        // double.Parse throws on non-numeric text, which ends the whole read.
                        _clientVersion = double.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members
    } // end of EventLockdownAccessRequest

} // end of CareEvent.EventCommunication.Model
