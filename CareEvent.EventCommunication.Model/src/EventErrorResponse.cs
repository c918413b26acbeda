/*
 * Reports an EventResult as an ErrorResponse element holding one Result child. The code and
 * optional text are attributes, and the subject is the element's text. ToXml writes that shape,
 * and FromXml fills the same EventResult object that Result returns. RequestId always stays empty,
 * SessionKey is not stored, and IsEncrypted is false.
 */
using System;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    public class EventErrorResponse : IXmlEventMessage
    {
        private const double Version = 1.0;

        private readonly string _requestId = string.Empty;
        /// <summary>
        /// readonly fixes the reference but not the contents. FromXml changes this object, so an
        /// EventResult passed to the constructor is altered by a later read.
        /// </summary>
        private readonly EventResult _result = new EventResult();
	
#region Constructors
        public EventErrorResponse()
        { 
            // default constructor
        }
        /// <summary>
        /// The given object is kept as is, and its ResultText and ResultSubject are what ToXml
        /// writes.
        /// </summary>
        public EventErrorResponse( EventResult result )
        {
            _result = result;
        }
#endregion

        public EventResult Result
        {
            get
            {
                return _result;
            }
        }

        #region IEventMessage Members
        public EventMessages Type
        {
            get
            {
                return EventMessages.ErrorResponse;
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

        #region IXmlConvertible Members
        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "ErrorResponse" );

            // write version number
            writer.WriteAttributeString( "v", Version.ToString( "F1", CultureInfo.InvariantCulture ) );
            writer.WriteStartElement( "Result" );
            writer.WriteAttributeString( "ResultCode", ( (int)_result.Result ).ToString() );
            // Text is left out when it is empty. FromXml turns a missing Text back into an empty
            // string, so both cases read back as empty.
            if ( string.IsNullOrEmpty( _result.ResultText ) == false )
            {
                writer.WriteAttributeString( "Text", _result.ResultText );
            }

            writer.WriteString( _result.ResultSubject );
            writer.WriteEndElement();

            writer.WriteEndElement();

        }

        public void FromXml( XmlReader reader )
        {
            reader.MoveToContent();

            reader.ReadStartElement( "ErrorResponse" );
            while ( reader.NodeType != XmlNodeType.EndElement )
            {
                switch ( reader.Name )
                {
                    case "Result":
                        // handle the result children
                        string sResult = reader.GetAttribute( "ResultCode" );
                        // Code and Text are read before ReadElementContentAsString moves off
                        // Result. A missing or empty code leaves the current Result unchanged, and
                        // non-numeric text makes Int32.Parse throw.
                        if ( string.IsNullOrEmpty( sResult ) == false )
                        {
                            _result.Result = (EventResults)(Int32.Parse( sResult ));
                        }
                        _result.ResultText = reader.GetAttribute( "Text" ) ?? string.Empty;

                        // Reads the element's text as the subject and moves the reader past the
                        // Result element.
                        _result.ResultSubject = reader.ReadElementContentAsString();
                        break;

                    default:
                        // otherwise ignore it...
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }
#endregion
    }
}
