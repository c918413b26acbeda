/*
 * Carries a request id and a session key as an XML message with an AudioSyncRequest root element
 * and a fixed version attribute. ToXml writes both values as child elements. FromXml reads them
 * back in any order and skips any child it does not know, so what one side writes the other side
 * can read. Type reports the AudioSyncRequest kind, and IsEncrypted is a constant false.
 */
using System;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    public class AudioSyncRequest : IXmlEventMessage
    {
        /// <summary>
        /// Written as "1.0" through the F1 format with the invariant culture. FromXml never reads
        /// the v attribute, so it has no effect on parsing.
        /// </summary>
        private const double Version = 1.0;

        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        #region Constructors
        public AudioSyncRequest()
        { }

        /// <summary>
        /// The session key stays empty until it is set through SessionKey. ToXml still writes an
        /// empty SessionKey element in that case.
        /// </summary>
        public AudioSyncRequest( string requestId )
        {
            _requestId = requestId;
        }
        #endregion

        #region IXmlConvertible Members
        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "AudioSyncRequest" );

            // write version number
            writer.WriteAttributeString( "v", Version.ToString( "F1", CultureInfo.InvariantCulture ) );

            // write params
            writer.WriteElementString( "RequestId", _requestId );
            writer.WriteElementString( "SessionKey", _sessionKey );
            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            // MoveToContent skips a leading declaration or whitespace so that ReadStartElement
            // lands on the root. ReadStartElement throws if the root has another name.
            reader.MoveToContent();

            reader.ReadStartElement( "AudioSyncRequest" );
            // Each branch consumes one whole child, either by ReadElementContentAsString or by
            // Skip. That keeps the reader moving, so the loop reaches the root's closing tag.
            while ( reader.NodeType != XmlNodeType.EndElement )
            {
                switch ( reader.Name )
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;

                    case "SessionKey":
                        _sessionKey = reader.ReadElementContentAsString();
                        break;

                    // Unknown children are skipped whole, so extra elements from a sender do not
                    // disturb reading RequestId and SessionKey.
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }
        #endregion

        #region IEventMessage Members
        public EventMessages Type
        {
            get
            {
                return EventMessages.AudioSyncRequest;
            }
        }

        public string RequestId
        {
            get
            {
                return _requestId;
            }
        }

        public string SessionKey
        {
            get
            {
                return _sessionKey;
            }
            set
            {
                _sessionKey = value;
            }
        }

        public bool IsEncrypted 
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
