/*
 * Carries login credentials, plus device details in the older protocol layout, as an
 * AuthenticationRequest element. ToXml writes RequestId, SessionKey and a Login block with domain,
 * username and password, and adds a DeviceInfo block only when Version is below 2.0. FromXml reads
 * whichever of these children are present, in any order, and skips the rest. It never reads the v
 * attribute, so _version keeps its value after a read and decides the layout of a later ToXml.
 * IsEncrypted is true.
 */
using System;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    public class EventAuthenticationRequest : IXmlEventMessage
    {
        /// <summary>
        /// Defaults to 2.0, which leaves DeviceInfo out of ToXml. Setting Version to Version1_1, or
        /// to anything below 2.0, adds it.
        /// </summary>
        private double _version = EventAuthenticationRequest.Version2_0;

        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        // param values for Login
        private bool _isManualLogin = false;
        private string _domain = string.Empty;
        private string _username = string.Empty;
        private string _password = string.Empty;

        // param values for DeviceInfo
        private string _deviceId = string.Empty;
        /// <summary>
        /// Filled only through the properties or by a DeviceInfo child on read, and written only in
        /// the pre-2.0 layout.
        /// </summary>
        private string _osVersion = string.Empty;
        private string _deviceModel = string.Empty;
        private string _phoneNumber = string.Empty;
        private string _pushNotificationToken = string.Empty;

        public const double Version1_1 = 1.1;
        public const double Version2_0 = 2.0;

        #region Constructors
        public EventAuthenticationRequest()
        { 
            // default constructor
        }

        public EventAuthenticationRequest( string requestId )
        {
            _requestId = requestId;
        }
        #endregion

        #region IEventMessage Members
        public EventMessages Type
        {
            get
            {
                return EventMessages.AuthenticationRequest;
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
                return true;
            }
        }
        #endregion

        #region IXmlConvertible Members

        public void ToXml( XmlWriter writer )
        {
            writer.WriteStartElement( "AuthenticationRequest" );

            // write version number
            writer.WriteAttributeString( "v", _version.ToString( "F1", CultureInfo.InvariantCulture ) );

            // write params
            writer.WriteElementString( "RequestId", _requestId );
            writer.WriteElementString( "SessionKey", _sessionKey );

            writer.WriteStartElement( "Login" );

            // Convert.ToUInt16 turns the flag into 1 or 0, so a manual login is written as
            // IsManaualLogin="1". FromXml reads back the same attribute name.
            writer.WriteAttributeString( "IsManaualLogin", Convert.ToUInt16( _isManualLogin).ToString() );

            writer.WriteElementString( "Domain", _domain );
            writer.WriteElementString( "Username", _username );
            writer.WriteElementString( "Password", _password );

            writer.WriteEndElement();


            // The test is strictly below 2.0, so 1.1 writes DeviceInfo and 2.0 does not.
            if ( _version < EventAuthenticationRequest.Version2_0 )
            {
                // device info is not part of protocol version 2.0 and later.
                writer.WriteStartElement("DeviceInfo");

                writer.WriteElementString("Id", _deviceId);
                writer.WriteElementString("OS", _osVersion);
                writer.WriteElementString("Model", _deviceModel);
                writer.WriteElementString("Phone", _phoneNumber);
                writer.WriteElementString("PushToken", _pushNotificationToken);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public void FromXml( XmlReader reader )
        {
            reader.MoveToContent();

            reader.ReadStartElement( "AuthenticationRequest" );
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

                    case "Login":
                        // handle the login children
                        string manualLogin = reader.GetAttribute("IsManaualLogin");
                        // The attribute is read while the reader is still on the Login start tag.
                        // "1" becomes true through Int16 to bool and "0" becomes false. A missing
                        // attribute keeps the current flag, and non-numeric text makes
                        // Convert.ToInt16 throw FormatException.
                        if (!string.IsNullOrEmpty(manualLogin))
                        {
                            _isManualLogin = (Convert.ToBoolean(Convert.ToInt16(manualLogin)));
                        }

                        // A self-closing Login has no children or end tag, so the Read below steps
                        // past it. After a filled Login, that Read consumes </Login>.
                        if ( reader.IsEmptyElement == false )
                        {
                            reader.ReadStartElement( "Login" );
                            while ( reader.NodeType != XmlNodeType.EndElement )
                            {
                                switch ( reader.Name )
                                {
                                    case "Domain":
                                        _domain = reader.ReadElementContentAsString();
                                        break;

                                    case "Username":
                                        _username = reader.ReadElementContentAsString();
                                        break;

                                    case "Password":
                                        _password = reader.ReadElementContentAsString();
                                        break;

                                    default:
                                        // otherwise ignore it...
                                        reader.Skip();
                                        break;
                                }
                            }
                        }
                        reader.Read();
                        break;

                    case "DeviceInfo":
                        // DeviceInfo is parsed whenever it is present, whatever the version, even
                        // though ToXml writes it only below 2.0. Empty and filled elements follow
                        // the same Read pattern as Login.
                        if ( reader.IsEmptyElement == false )
                        {
                            reader.ReadStartElement( "DeviceInfo" );
                            while ( reader.NodeType != XmlNodeType.EndElement )
                            {
                                switch ( reader.Name )
                                {
                                    case "Id":
                                        _deviceId = reader.ReadElementContentAsString();
                                        break;

                                    case "OS":
                                        _osVersion = reader.ReadElementContentAsString();
                                        break;

                                    case "Model":
                                        _deviceModel = reader.ReadElementContentAsString();
                                        break;

                                    case "Phone":
                                        _phoneNumber = reader.ReadElementContentAsString();
                                        break;

                                    case "PushToken":
                                        _pushNotificationToken = reader.ReadElementContentAsString();
                                        break;

                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }
                        }
                        reader.Read();
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }
            // This consumes </AuthenticationRequest>, so the reader ends just past this message.
            reader.ReadEndElement();
        }

        #endregion

        public bool IsManualLogin
        {
            get
            {
                return _isManualLogin;
            }
            set
            {
                _isManualLogin = value;
            }
        }

        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                _domain = value;
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public string DeviceId
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }

        public string OSVersion
        {
            get
            {
                return _osVersion;
            }
            set
            {
                _osVersion = value;
            }
        }

        public string DeviceModel
        {
            get
            {
                return _deviceModel;
            }
            set
            {
                _deviceModel = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                _phoneNumber = value;
            }
        }

        public string PushNotificationToken
        {
            get
            {
                return _pushNotificationToken;
            }
            set
            {
                _pushNotificationToken = value;
            }
        }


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
    }

}
