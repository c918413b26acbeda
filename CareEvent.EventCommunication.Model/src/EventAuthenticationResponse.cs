/*
 * Defines the bit values for features the server switches off, and the login reply that carries
 * them. ToXml writes the version, the current sequence id and the excluded features as root
 * attributes, then the RequestId element, a Result element (code and optional Text as attributes,
 * subject as text), UserId and DisplayName. FromXml reads the two root attributes before entering
 * the element, then dispatches on child names and skips unknown ones. FromXml writes result fields
 * into the existing Result object rather than creating a new one.
 */
using System;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Features the server tells the client to turn off; zero means none.
    /// </summary>
    public enum ExcludedFeatures
    {
        /// <summary>
        /// The values are distinct powers of two, so several features can be combined by OR. For
        /// example, ReadStatus | DirectConnect is 1 + 16 = 17, and 17 goes on the wire as a plain
        /// int.
        /// </summary>
        None = 0,
        ReadStatus = 1,
        StaffAssignments = 2,
        ProviderNoteFeature = 4,
        /// <summary>
        /// Notes is an alias and shares the value 4 with ProviderNoteFeature.
        /// </summary>
        Notes = ProviderNoteFeature,
        MessagingFeature = 8,
        /// <summary>
        /// Messages, TextMessaging and CommunicationConversation are all aliases for the value 8,
        /// so excluding any one of them excludes all.
        /// </summary>
        Messages = MessagingFeature,
        TextMessaging = MessagingFeature,
        CommunicationConversation = MessagingFeature,
        DirectConnect = 16,
        DisconnectHandlers = 32,
        CanCreateRemarks = 64
    }

    /// <summary>
    /// Login reply with result, user identity and the latest sequence id for the user.
    /// </summary>
    public class EventAuthenticationResponse : IXmlEventMessage
    {
        /// <summary>
        /// Written as "2.2" through the F1 format. FromXml does not read the version back.
        /// </summary>
        private const double Version = 2.2;

        public ExcludedFeatures ExcludedFeatures { get; set; }

        /// <summary>
        /// Each instance starts with its own EventResult; the two-argument constructor replaces it.
        /// Both ToXml and FromXml dereference Result, so it must not be set to null.
        /// </summary>
        public EventResult Result { get; set; } = new EventResult();

        public Guid UserId { get; set; } = Guid.Empty;

        public string UserDisplayName { get; set; } = string.Empty;

        /// <summary>
        /// -1 means no known sequence id. It is the default on both sides of the CurrentSeqId
        /// attribute.
        /// </summary>
        public long CurrentNumericId { get; set; } = -1;

        public string RequestId { get; set; } = string.Empty;

#region Constructors

        public EventAuthenticationResponse()
        { }

        public EventAuthenticationResponse( string requestId, EventResult result )
        {
            this.RequestId = requestId;
            this.Result = result;
        }


        #endregion



        #region IEventMessage Members

        public EventMessages Type
        {
            get
            {
                return EventMessages.AuthenticationResponse;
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
                return true;
            }
        }
        #endregion

        #region IXmlConvertible Members
        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "AuthenticationResponse" );

            // write version number
            writer.WriteAttributeString( "v", Version.ToString( "F1", CultureInfo.InvariantCulture ) );

            // Current SequenceId (numeric id of last message in DB for this user)
            EventXmlParseHelper.WriteAttribute( writer, "CurrentSeqId", this.CurrentNumericId, -1L );
            // Zero means no excluded features and is presumably left out, matching the reader's
            // default of 0.
            EventXmlParseHelper.WriteAttribute( writer, "ExcludedFeatures", (int)this.ExcludedFeatures, 0 );

            // write params
            writer.WriteElementString( "RequestId", this.RequestId );

            writer.WriteStartElement( "Result" );
            // The result code is written as its decimal int value and parsed back with
            // Int32.Parse.
            writer.WriteAttributeString( "ResultCode", ( (int)this.Result.Result ).ToString() );
            // Text is optional; the reader turns a missing attribute into an empty string.
            if ( string.IsNullOrEmpty( this.Result.ResultText ) == false )
            {
                writer.WriteAttributeString( "Text", this.Result.ResultText );
            }
            // The subject goes in as element text, escaped by WriteString, and FromXml reads it
            // with ReadElementContentAsString.
            writer.WriteString( this.Result.ResultSubject );
            writer.WriteEndElement();

            writer.WriteElementString( "UserId", this.UserId.ToString() );
            writer.WriteElementString( "DisplayName", this.UserDisplayName );
            
            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            reader.MoveToContent();

            this.CurrentNumericId  = EventXmlParseHelper.GetLongAttribute( reader, "CurrentSeqId", -1 );
            // Any int is cast to the enum, so combined bit values such as 17 come through
            // unchanged.
            this.ExcludedFeatures  = (ExcludedFeatures)EventXmlParseHelper.GetIntAttribute(reader, "ExcludedFeatures", 0);

            reader.ReadStartElement( "AuthenticationResponse" );
            while ( reader.NodeType != XmlNodeType.EndElement )
            {
                switch ( reader.Name )
                {
                    case "RequestId":
                        this.RequestId = reader.ReadElementContentAsString();
                        break;

                    case "Result":
                        // handle the result children
                        string sResult = reader.GetAttribute( "ResultCode" );
                        // When ResultCode is missing or empty, the code already held in Result
                        // stays as it is.
                        if ( string.IsNullOrEmpty( sResult ) == false )
                        {
                            this.Result.Result = (EventResults)(Int32.Parse( sResult ));
                        }
                        // Attributes are read before ReadElementContentAsString moves the reader
                        // past Result.
                        this.Result.ResultText = reader.GetAttribute( "Text" ) ?? string.Empty;

                        this.Result.ResultSubject = reader.ReadElementContentAsString();
                        break;

                    case "UserId":
                        // Malformed UserId text makes the Guid constructor throw, which aborts the
                        // read.
                        this.UserId = new Guid( reader.ReadElementContentAsString() );
                        break;

                    case "DisplayName":
                        this.UserDisplayName = reader.ReadElementContentAsString();
                        break;

                    default:
                        // otherwise ignore it...
                        reader.Skip();
                        break;
                }
            }
            // Consumes the closing AuthenticationResponse tag.
            reader.ReadEndElement();            
        }
        #endregion
    }
}
