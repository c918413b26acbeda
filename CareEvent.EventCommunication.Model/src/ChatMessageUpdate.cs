/*
 * Describes a status change for chat messages and serializes it in one of two layouts, chosen by
 * Version. Below 2.0 the data are child elements: a MessageIds list, SenderId, a single
 * RecipientId, Date and a short Status. At 2.0 and above the scalar values become root attributes,
 * and each recipient becomes a Recipient child. FromXml reads the v attribute first, picks the
 * matching parser and leaves _version set, so a later ToXml writes the same layout. The two
 * layouts keep recipients in different fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    [System.Serializable]
    public class ChatMessageUpdate : IXmlEventMessage
    {
        // ChatMessageUpdate contains enough information to uniquely identify a
        // message/recipient on the Event Server. This information includes:
        // the conversation identifier, a list message identifiers, and a recipient identifier.
        // This information, along with a status type and timestamp, is encapsulated
        // in a <class>ChatMessageUpdate</class> object.

        // Version numbering:
        // ------------------
        // 1.0 = CareChatMessageUpdate
        // 2.0 = New updated message that includes the conversation Id (group id) another change was
        //       that multiple recipients are supported, so this is just adding a feature and
        //       changing some of the XML structure.

        // -> by default we write out using version 2.0
        public const double Version1_0 = 1;
        public const double Version2_0 = 2.0;
        
        /// <summary>
        /// Defaults to 2.0, so new messages use the attribute layout. Any value below 2.0, such as
        /// 1.5, selects the element layout in both ToXml and FromXml.
        /// </summary>
        private double _version = Version2_0; // for writing out/sending to the Event Server
        public double Version
        {
            get 
            { 
                return _version; 
            }
            set 
            {
                _version = value;
            }
        }


        

        // -> RequestId isn't used yet...   Added for Version 2.0
        private string _requestId = string.Empty;

        /// <summary>
        /// -1 stands for no sequence id. The same -1 is passed as the default to the helper when
        /// writing SeqId and when reading it.
        /// </summary>
        private long _sequenceId = -1;          // Version 2.0
        private Guid _groupId = Guid.Empty; // the conversation Id / group id  - Version 2.0
        private Guid _senderId = Guid.Empty; // Version 2.0
        private List<Guid> _recipientIds = new List<Guid>();
        /// <summary>
        /// Set to the current local time at construction. The v1 read replaces it only when Date
        /// has text. The v2 read always overwrites it with what GetDateAttribute returns.
        /// </summary>
        private DateTimeOffset _dateTime = DateTimeOffset.Now;
        private MessageStatuses _type = MessageStatuses.Unknown;
        /// <summary>
        /// Only the v1 layout writes the whole list. The v2 layout writes just the first entry,
        /// through Id.
        /// </summary>
        private List<Guid> _messageIds = new List<Guid>();
        /// <summary>
        /// Used only by the v1 layout. The v2 layout writes and reads RecipientIds instead, so
        /// neither field is carried by the other layout.
        /// </summary>
        private Guid _recipientId = Guid.Empty; // Version 1.0 holds the single recipient value
		
        #region Constructors
        public ChatMessageUpdate(){ }
        #endregion

        #region Property Methods
        /// <summary>
        /// The getter returns the first message id, or Guid.Empty when the list is empty. The
        /// setter replaces the whole list with a one-element list, which drops the other ids and
        /// detaches any list handed in through MessageIds.
        /// </summary>
        public Guid Id
        {
            get
            {            
                if( _messageIds.Count > 0 )
                    return _messageIds[ 0 ];
                return Guid.Empty;
            }
            set
            {
                _messageIds = new List<Guid>() { value };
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

        public Guid GroupId
        {
            get
            {
                return _groupId;
            }
            set
            {
                _groupId = value;
            }
        }


        public Guid SenderId
        {
            get
            {
                return _senderId;
            }
            set
            {
                _senderId = value;
            }
        }

        /// <summary>
        /// The getter returns the live list, and the v2 read appends to it. Reading into a reused
        /// instance therefore adds to the recipients it already holds.
        /// </summary>
        public List<Guid> RecipientIds
        {
            get
            {
                return _recipientIds;
            }
            set
            {
                _recipientIds = value;
            }
        }

        public DateTimeOffset DateTime
        {
            get
            {
                return _dateTime;
            }
            set
            {
                _dateTime = value;
            }
        }

        public MessageStatuses UpdateType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

		/// <summary>
		/// Carried only by the v2 layout, as the SingleMsgUpdate attribute with false as its
		/// default.
		/// </summary>
		private bool _isSingleMessageUpdate;
		
		/// <summary>
        /// Whether this is a single message update
        /// or not.
        /// </summary>
        public bool IsSingleMessageUpdate
        {
            get { return _isSingleMessageUpdate; }   
            set { _isSingleMessageUpdate = value; }
        }
        
        /// <summary>
        /// The v1 read appends parsed ids to this list rather than replacing it.
        /// </summary>
        public List<Guid> MessageIds
        {
            get
            {
                return _messageIds;
            }
            set
            {
                _messageIds = value;
            }
        }

        public Guid RecipientId
        {
            get
            {
                return _recipientId;
            }
            set
            {
                _recipientId = value;
            }
        }
        #endregion

        #region IEventMessage Members

        public EventMessages Type
        {
            get
            {
                return EventMessages.MessageStatusUpdate;
            }
        }

        /// <summary>
        /// Unlike SessionKey this can be set, but neither ToXml nor FromXml includes it, so it
        /// stays with this instance.
        /// </summary>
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
        #endregion

        #region IXmlConvertible Members
        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "MessageStatusUpdate" );

            // write version number
            EventXmlParseHelper.WriteAttribute( writer, "v", _version.ToString( "F1", CultureInfo.InvariantCulture ), "" );
            // Anything below 2.0 gives the element layout. For example, 1.0 takes this branch and
            // 2.0 takes the attribute branch.
            if( _version < ChatMessageUpdate.Version2_0 )
            {
                writer.WriteStartElement( "MessageIds" );
            
                foreach( Guid id in _messageIds )
                    writer.WriteElementString( "MessageId", id.ToString() );

                writer.WriteEndElement();

                // MinValue becomes an empty Date element, which the v1 read treats as no date.
                // Otherwise F trims trailing zero fraction digits and zzz adds the offset, for
                // example +01:00.
                string dateString = (DateTime != System.DateTimeOffset.MinValue) ? 
                    DateTime.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture) : String.Empty;

                writer.WriteElementString( "SenderId", _senderId.ToString() );
                writer.WriteElementString( "RecipientId", _recipientId.ToString() );
                writer.WriteElementString( "Date", dateString );
                // Written as the enum's short value, to match short.Parse in the v1 read.
                writer.WriteElementString( "Status", ( (short)_type ).ToString() );
            }
            else
            {
                // attributes: Id, GroupId, SenderId, Date, Status
                EventXmlParseHelper.WriteAttribute( writer, "Id", this.Id, Guid.Empty );

                // Id above carries only the first message id in this layout. Each call passes the
                // field's initial value as the default argument.
                EventXmlParseHelper.WriteAttribute( writer, "GroupId", this._groupId, Guid.Empty );
                EventXmlParseHelper.WriteAttribute( writer, "SeqId", _sequenceId, -1L );
                EventXmlParseHelper.WriteAttribute( writer, "SenderId", this._senderId, Guid.Empty );
                EventXmlParseHelper.WriteAttribute( writer, "Date", _dateTime, default(DateTimeOffset) );
                // Status is written as an int here, whereas the v1 layout writes it as a short.
                EventXmlParseHelper.WriteAttribute( writer, "Status", (int)this._type, -1 );
                EventXmlParseHelper.WriteAttribute( writer, "SingleMsgUpdate", this._isSingleMessageUpdate, false );

                // Each recipient becomes an empty Recipient element with only an Id attribute. An
                // empty list writes no children.
                foreach( Guid id in _recipientIds )
				{
                    writer.WriteStartElement( "Recipient" );
                    EventXmlParseHelper.WriteAttribute( writer, "Id", id, Guid.Empty );
					writer.WriteEndElement();
				}
            }
            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            reader.MoveToContent();

            string sVersion = EventXmlParseHelper.GetStringAttribute( reader, "v", "" );
            // If the "" fallback comes back for a missing v attribute, double.Parse throws
            // FormatException, so every message read here needs a version.
            this._version = double.Parse( sVersion, CultureInfo.InvariantCulture );

            if ( this._version < ChatMessageUpdate.Version2_0 )
            {
                reader.ReadStartElement( "MessageStatusUpdate" );
                while ( reader.NodeType != XmlNodeType.EndElement )
                {
                    switch ( reader.Name )
                    {
                        case "MessageIds":
                            // A self-closing MessageIds has no end tag, so the inner loop is
                            // skipped and the Read below steps past it. After a filled list, the
                            // same Read consumes </MessageIds>.
                            if ( reader.IsEmptyElement == false )
                            {
                                reader.ReadStartElement( "MessageIds" );
                                while ( reader.NodeType != XmlNodeType.EndElement )
                                {
                                    Guid id = Guid.Empty;
                                    if ( reader.Name == "MessageId" )
                                    {
                                        id = new Guid( reader.ReadElementContentAsString() );
                                        _messageIds.Add( id );
                                    }
                                    else
                                    {
                                        reader.Skip();
                                    }
                                }
                            }
                            reader.Read();
                            break;

                        case "SenderId":
                            _senderId = new Guid( reader.ReadElementContentAsString() );
                            break;

                        case "RecipientId":
                            _recipientId = new Guid( reader.ReadElementContentAsString() );
                            break;

                        case "Date":
                            string strDate = reader.ReadElementContentAsString();
                            if (String.IsNullOrEmpty(strDate) == false)
                            {
                                // ParseExact accepts only the layout ToXml writes. Any other text
                                // throws FormatException.
                                _dateTime = DateTimeOffset.ParseExact(strDate, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                            }
                            break;

                        case "Status":
                            string sStatus = reader.ReadElementContentAsString();
                            if ( string.IsNullOrEmpty( sStatus ) == false )
                            {
                                // The cast keeps any short value, even one that matches no
                                // MessageStatuses member.
                                _type = (MessageStatuses)short.Parse( sStatus );
                            }
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
            else
            {
                // This goes through the Id setter, so the message id list becomes exactly this one
                // Guid.
                Id = EventXmlParseHelper.GetGuidAttribute(reader, "Id", Guid.Empty);

                this._groupId    = EventXmlParseHelper.GetGuidAttribute   ( reader, "GroupId" ,     Guid.Empty );
                _sequenceId      = EventXmlParseHelper.GetLongAttribute  ( reader, "SeqId" ,        -1 );
                this._senderId   = EventXmlParseHelper.GetGuidAttribute   ( reader, "SenderId",     Guid.Empty );
                this._dateTime   = EventXmlParseHelper.GetDateAttribute   ( reader, "Date",         default(DateTimeOffset) );
                // The -1 fallback is cast to MessageStatuses, which C# allows even when no member
                // has that value.
                this._type       = (MessageStatuses)EventXmlParseHelper.GetIntAttribute(reader, "Status", -1 );
		        this._isSingleMessageUpdate  = EventXmlParseHelper.GetBoolAttribute ( reader ,"SingleMsgUpdate", false );

                // Captured before ReadStartElement moves past the root. A self-closing root has no
                // children and no end tag, so the loop and ReadEndElement must not run.
                bool isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement( "MessageStatusUpdate" );

                // be sure there are recipients
                if ( !isEmpty && reader.NodeType != XmlNodeType.None )
                {
                    // The None check also covers a root followed by the end of input.
                    while ( reader.NodeType != XmlNodeType.EndElement )
                    {
                        if ( reader.Name == "Recipient" )
                        {
                            Guid id = EventXmlParseHelper.GetGuidAttribute( reader, "Id", Guid.Empty );
                            this._recipientIds.Add(id);
                            // The Id attribute is read in place, then Read moves one node on,
                            // which passes a self-closing Recipient like those ToXml writes.
                            reader.Read();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    reader.ReadEndElement();
                }
            }
        }

        #endregion
    }
}
