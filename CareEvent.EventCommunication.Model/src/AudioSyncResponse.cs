/*
 * Carries a request id and a set of ringtones keyed by Guid, serialized as an AudioSyncResponse
 * element. ToXml writes RequestId and then a Ringtones wrapper with one Ringtone element per
 * entry, holding the name as an attribute and the Guid as text. FromXml rebuilds EventRingtone
 * objects from that shape and adds them to the same dictionary. SessionKey is ignored, and
 * IsEncrypted is false.
 */
using System;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    public class AudioSyncResponse : IXmlEventMessage
    {
        private const double Version = 1.0;

        private string _requestId = string.Empty;
        /// <summary>
        /// Starts as an empty dictionary, not null, so ToXml can enumerate a fresh message. FromXml
        /// adds to whatever dictionary is present rather than replacing it.
        /// </summary>
        private GuidToEventRingtoneDictionary _ringtones = new GuidToEventRingtoneDictionary();

        #region Constructors
        public AudioSyncResponse() 
        { }

        public AudioSyncResponse( string requestId )
        {
            _requestId = requestId;
        }
        #endregion

        /// <summary>
        /// The setter swaps in the caller's dictionary. Setting null makes ToXml throw when it
        /// reads Values.
        /// </summary>
        public GuidToEventRingtoneDictionary Ringtones
        {
            set
            {
                _ringtones = value;
            }
            get
            {
                return _ringtones;
            }
        }

        #region IXmlConvertible Members
        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "AudioSyncResponse" );

            // write version number
            writer.WriteAttributeString( "v", Version.ToString( "F1", CultureInfo.InvariantCulture ) );

            // write params
            writer.WriteElementString( "RequestId", _requestId );

            writer.WriteStartElement( "Ringtones" );

            // Element order follows the dictionary's Values enumeration. A tone named Chime with
            // id X is written as <Ringtone Name="Chime">X</Ringtone>, with X in Guid's default
            // hyphenated text form.
            foreach ( EventRingtone tone in _ringtones.Values )
            {
                writer.WriteStartElement( "Ringtone" );
                writer.WriteAttributeString( "Name", tone.Name );
                writer.WriteString( tone.Id.ToString() );
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            reader.MoveToContent();

            reader.ReadStartElement( "AudioSyncResponse" );
            while ( reader.NodeType != XmlNodeType.EndElement )
            {
                switch ( reader.Name )
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;

                    case "Ringtones":
                        // An empty <Ringtones/> has no end tag, so the inner loop is skipped and
                        // the Read below moves past it. After a filled element, the same Read
                        // consumes </Ringtones>.
                        if ( reader.IsEmptyElement == false )
                        {
                            reader.ReadStartElement( "Ringtones" );
                            while ( reader.NodeType != XmlNodeType.EndElement )
                            {
                                // Name has to be read first, because ReadElementContentAsString
                                // moves the reader past the element and its attributes. A missing
                                // Name becomes an empty string.
                                string name = reader.GetAttribute( "Name" ) ?? string.Empty;

                                // Every child of Ringtones is treated as a Ringtone. The Guid
                                // constructor throws FormatException on text that is not a Guid,
                                // and that ends the whole read.
                                EventRingtone tone = new EventRingtone( new Guid( reader.ReadElementContentAsString() ), name );
                                _ringtones.Add( tone.Id, tone );
                            }
                        }
                        reader.Read();
                        break;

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
                return EventMessages.AudioSyncResponse;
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
                return string.Empty;
            }
            set
            {
                // Not supported by this message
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
