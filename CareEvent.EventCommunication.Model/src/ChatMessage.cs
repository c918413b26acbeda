/*
 * Converts one chat message to and from an XML element named Message. ToXml writes the version and
 * the request, group and sequence ids as root attributes, then child elements for message id,
 * sender, recipients, status, date, text and typed content. FromXml reads those root attributes
 * first, then walks the children by name and skips any it does not know. The two methods must stay
 * in step: both use the same date pattern and encode status and content type as short numbers.
 * FromXml appends recipients to the existing list, so reading into a reused instance adds to the
 * recipients already there.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// One chat message; the request id, group id and sequence id are root attributes, everything
    /// else is a child element.
    /// </summary>
    [System.Serializable]
    public class ChatMessage : IXmlEventMessage
    {
        /// <summary>
        /// A new message gets a fresh Guid; FromXml overwrites it when MessageId is present.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        /// <summary>
        /// -1 means no sequence id. ToXml passes -1L as the SeqId default and FromXml falls back to
        /// -1 when SeqId is absent, so the value survives a round trip.
        /// </summary>
        private long _sequenceId = -1;
        private Guid _sender = Guid.Empty;
        private string _senderName = string.Empty;
        private List<Guid> _recipients = new List<Guid>();
        /// <summary>
        /// Set to the moment the object is built; a received message whose Date is missing or empty
        /// keeps that local construction time.
        /// </summary>
        private DateTimeOffset _datetime = DateTimeOffset.Now;
        private string _message = string.Empty;
        /// <summary>
        /// Stays None when the received Content element has no Type attribute or an empty one.
        /// </summary>
        private MessageContentTypes _contentType = MessageContentTypes.None;
        private string _content = string.Empty;
        /// <summary>
        /// Stays Unknown when the received Status element is missing or empty.
        /// </summary>
        private MessageStatuses _status = MessageStatuses.Unknown;
        private Guid _conversationId = Guid.Empty;
        private string _requestId = string.Empty;
		/// <summary>
		/// Always written as 1.1, whatever format the receiver expects.
		/// </summary>
		private const double Version = 1.1;
        private Guid _attachedProviderNoteId = Guid.Empty;

        public ChatMessage(){ }

        #region Properties

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public long SequenceId
        {
            get
            {
                return _sequenceId;
            }
            set
            {
                _sequenceId = value;
            }
        }

        public Guid SenderId
        {
            get
            {
                return _sender;
            }
            set
            {
                _sender = value;
            }
        }

        public string SenderName
        {
            get
            {
                return _senderName;
            }
            set
            {
                _senderName = value;
            }
        }

        /// <summary>
        /// The getter hands out the live list, so callers can add to it in place; the setter swaps
        /// in another list, and FromXml adds to whichever list is current.
        /// </summary>
        public List<Guid> Recipients
        {
            get
            {
                return _recipients;
            }
            set
            {
                _recipients = value;
            }
        }

        public DateTimeOffset DateTime
        {
            get
            {
                return _datetime;
            }
            set
            {
                _datetime = value;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public MessageContentTypes ContentType
        {
            get
            {
                return _contentType;
            }
            set
            {
                _contentType = value;
            }
        }

        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
            }
        }

        public MessageStatuses Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
       
        public Guid ConversationId
        {
            get
            {
                return _conversationId;
            }
            set
            {
                _conversationId = value;
            }
        }


        #endregion

        #region IEventMessage Members

        public EventMessages Type
        {
            get
            {
                return EventMessages.Message;
            }
        }

        public string RequestId
        {
            get
            {
                return _requestId;
            }
            set
            {
                _requestId = value;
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
		
		public Guid AttachedProviderNoteId
        {
            get
            {
                return _attachedProviderNoteId;
            }
            set
            {
                _attachedProviderNoteId = value;
            }
        }

        #endregion
        #region IXmlConvertible Members

        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "Message" );

            // write version number
            writer.WriteAttributeString( "v", Version.ToString( "F1", CultureInfo.InvariantCulture ) );

            // write params
            EventXmlParseHelper.WriteAttribute( writer, "RequestId", this._requestId, string.Empty );

            EventXmlParseHelper.WriteAttribute( writer, "GroupId", _conversationId, Guid.Empty );
            // -1L keeps the sentinel typed as long, the same type as the field, and is the same
            // value FromXml uses as its default.
            EventXmlParseHelper.WriteAttribute( writer, "SeqId", _sequenceId, -1L );

            // The root attributes must be written before the first child element, as XmlWriter
            // only allows attributes on an open start tag.
            writer.WriteElementString( "MessageId", _id.ToString() );
            writer.WriteElementString( "SenderId", _sender.ToString() );
            writer.WriteElementString( "SenderName", _senderName );

            writer.WriteStartElement( "RecipientIds" );
            // Each recipient becomes its own RecipientId child, in list order. With an empty list
            // WriteEndElement closes RecipientIds in short form, which is the self-closing case
            // FromXml handles.
            foreach ( Guid id in _recipients )
            {
                writer.WriteElementString( "RecipientId", id.ToString() );
            }
            writer.WriteEndElement();

            // The enum is cast to short and written in decimal, so status 3 travels as "3".
            // FromXml reads it back with short.Parse, so status values must fit in a short.
            writer.WriteElementString( "Status", ( (short)_status ).ToString() );

            // MinValue is sent as an empty Date, which FromXml ignores, leaving the reader's
            // default of the time it was created.
            string dateString = (_datetime != System.DateTimeOffset.MinValue) ? 
                _datetime.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", System.Globalization.CultureInfo.InvariantCulture) : String.Empty;
            // The pattern writes up to seven fractional digits plus the offset, and the F
            // specifiers drop trailing zeros. FromXml parses with the identical pattern.
            writer.WriteElementString( "Date", dateString );
            
            writer.WriteElementString( "Message", _message );

            writer.WriteStartElement( "Content" );
            // The content type goes in an attribute so the content itself can be any text.
            writer.WriteAttributeString( "Type", ( (short)_contentType ).ToString() );
            // WriteString escapes characters such as < and &, so arbitrary content is safe inside
            // the element and comes back unescaped from ReadElementContentAsString.
            writer.WriteString(_content);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            // MoveToContent moves past the declaration, whitespace and comments, so the attribute
            // reads that follow look at the Message element itself.
            reader.MoveToContent();

            // Root attributes must be read before ReadStartElement moves off the element.
            _requestId = EventXmlParseHelper.GetStringAttribute( reader, "RequestId", "" );
            _conversationId = EventXmlParseHelper.GetGuidAttribute( reader,  "GroupId", Guid.Empty );
            _sequenceId = EventXmlParseHelper.GetLongAttribute( reader, "SeqId", -1 );
 
            reader.ReadStartElement("Message");
            // The loop ends only at the closing Message tag, so every case below must advance the
            // reader by reading, skipping or stepping past its element.
            while ( reader.NodeType != XmlNodeType.EndElement )
            {
                switch ( reader.Name )
                {
                    case "MessageId":
                        // The Guid constructor throws FormatException on malformed text, so a bad
                        // MessageId aborts the whole read. The same applies to SenderId and
                        // RecipientId.
                        _id = new Guid( reader.ReadElementContentAsString() );
                        break;

                    case "SenderId":
                        _sender = new Guid( reader.ReadElementContentAsString() );
                        break;

                    case "SenderName":
                        _senderName = reader.ReadElementContentAsString();
                        break;

                    case "RecipientIds":
                        // A self-closing RecipientIds has no end tag, so only the Read below is
                        // needed.
                        if ( reader.IsEmptyElement == false )
                        {
                            reader.ReadStartElement( "RecipientIds" );
                            while ( reader.NodeType != XmlNodeType.EndElement )
                            {
                                Guid temp = Guid.Empty;
                                // Children of RecipientIds other than RecipientId are skipped, so
                                // unexpected elements in the list do not stop the loop.
                                if ( reader.Name == "RecipientId" )
                                {
                                    temp = new Guid( reader.ReadElementContentAsString() );
                                    _recipients.Add( temp );
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                        }
                        // Consumes the RecipientIds end tag, or the self-closing element itself.
                        reader.Read();
                        break;

                    case "Status":
                        string sStatus = reader.ReadElementContentAsString();
                        if ( string.IsNullOrEmpty( sStatus ) == false )
                        {
                            // short.Parse throws on non-numeric or out-of-range text; for example,
                            // "70000" fails.
                            _status = (MessageStatuses)short.Parse( sStatus );
                        }
                        break;

                    case "Date":
                        string strDate = reader.ReadElementContentAsString();
                        if (String.IsNullOrEmpty(strDate) == false)
                        {
                            // ParseExact accepts only this exact pattern, the one ToXml writes. A
                            // date in any other layout throws FormatException.
                            _datetime = DateTimeOffset.ParseExact(strDate, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                        }
                        break;

                    case "Message":
                        _message = reader.ReadElementContentAsString();
                        break;

                    case "Content":
                        // handle the content children
                        string sType = reader.GetAttribute( "Type" );
                        // Type must be read while the reader is still on the Content start tag. A
                        // missing Type leaves the previous content type in place.
                        if ( string.IsNullOrEmpty( sType ) == false )
                        {
                            _contentType = (MessageContentTypes)short.Parse( sType );
                        }

                        // Reads the text content and moves the reader past the Content end tag.
                        _content = reader.ReadElementContentAsString();
                        break;

                    default:
                        // otherwise ignore it...
                        reader.Skip();
                        break;
                }
            }
            // Consumes the closing Message tag and leaves the reader on the node that follows.
            reader.ReadEndElement();
        }

        #endregion
    }
}
