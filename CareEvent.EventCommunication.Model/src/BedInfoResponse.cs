/*
 * Carries a result code and a list of institutions as a BedInfoResponse element. The request id
 * and result code travel as root attributes, and the institutions travel as child elements. ToXml
 * writes the attributes and hands the list to EventXmlParseHelper.WriteInstitution. FromXml reads
 * the attributes while the reader is still on the root, then gathers every Institution child
 * through EventXmlParseHelper.ParseInstitutions. IsEncrypted is true, and SessionKey is not
 * stored.
 */
using System;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    public class BedInfoResponse : IXmlEventMessage
    {
        private const double Version = 1.0;

        private string _requestId = string.Empty;
        /// <summary>
        /// Both fields start non-null so ToXml works on a fresh message. FromXml sets Result on the
        /// existing EventResult object and appends to the existing list. An EventResult or list
        /// passed in through a property is therefore changed in place by a later read.
        /// </summary>
        private EventResult _result = new EventResult();
        private EventInstitutionList _institutions = new EventInstitutionList();

        public BedInfoResponse() 
        { }

        public BedInfoResponse( string requestId )
        {
            _requestId = requestId;
        }		

        
        #region IEventMessage Members


        public EventMessages Type
        {
            get
            {
                return EventMessages.BedInfoResponse;
            }
        }

        public string RequestId
        {
            get
            {
                return string.Empty;
            }
        }

        public EventResult Result
        {
            set
            {
                _result = value;
            }
            get
            {
                return _result;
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

        public EventInstitutionList Institutions
        {
            set
            {
                _institutions = value;
            }
            get
            {
                return _institutions;
            }
        }

        #region IXmlConvertible Members

        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "BedInfoResponse" );

            // write version number
            writer.WriteAttributeString( "v", Version.ToString( "F1", CultureInfo.InvariantCulture ) );

            writer.WriteAttributeString( "RequestId", _requestId );
            // The result code is written as the enum's integer value, so a member with value 3
            // becomes ResultCode="3". FromXml casts it back.
            writer.WriteAttributeString( "ResultCode", ( (int)_result.Result ).ToString() );
            
            EventXmlParseHelper.WriteInstitution( writer, _institutions );

            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            reader.MoveToContent();

            // These attributes must be read before ReadStartElement moves the reader off the root.
            // The fallbacks passed are "" for RequestId and 0 for ResultCode.
            _requestId = EventXmlParseHelper.GetStringAttribute( reader, "RequestId", "" );
            _result.Result = (EventResults)EventXmlParseHelper.GetIntAttribute( reader, "ResultCode", 0 );

            reader.ReadStartElement( "BedInfoResponse" );

            // A self-closing root at the end of the input leaves the reader at None with no end
            // tag to read, so the loop and ReadEndElement are skipped.
            if ( reader.NodeType != XmlNodeType.None )
            {
                while ( reader.NodeType != XmlNodeType.EndElement )
                {
                    if ( reader.Name == "Institution" )
                    {
                        // Apart from Skip, this loop advances only through ParseInstitutions. That
                        // call has to move the reader past what it parses for the loop to reach
                        // the end tag.
                        _institutions.AddRange(EventXmlParseHelper.ParseInstitutions(reader));
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                reader.ReadEndElement();
            }
        }

        #endregion
    }
}
