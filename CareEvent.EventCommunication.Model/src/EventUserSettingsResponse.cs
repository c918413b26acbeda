/*
 * Carries a user's settings reply and converts it to and from nested XML: a request id, an
 * EventResult, the user's status and permissions, and delegate and delegator entries that each
 * have their own delegation status. ToXml writes a fixed layout: RequestId, then Result, then a
 * Settings element holding UserStatus, UserPermissions, Delegate and Delegator. FromXml reads the
 * same layout but matches children by name inside loops, so their order is free and unknown
 * elements are skipped. Any field whose element is absent keeps its current value. The two methods
 * share only the private fields, and FromXml fills them on whatever instance it is called on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventUserSettingsResponse : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        /// <summary>
        /// _result is readonly, but FromXml fills it in place instead of replacing it. When the
        /// constructor is handed an EventResult, reading XML into this object therefore updates
        /// that same EventResult instance.
        /// </summary>
        private readonly EventResult _result = new EventResult();

        /// <summary>
        /// Unknown doubles as "not set": ToXml leaves out the UserStatus element for it, and
        /// FromXml keeps it when no UserStatus element arrives.
        /// </summary>
        private UserStatuses _userStatus = UserStatuses.Unknown;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value. ToXml writes that as "0"
        /// because the UserPermissions element is always emitted.
        /// </summary>
        private UserPermissions _userPermissions;
        /// <summary>
        /// Both users start as empty EventUser instances rather than null, so a default response
        /// still writes Delegate and Delegator elements. Assigning null through the property is the
        /// only way to leave them out of the XML.
        /// </summary>
        private EventUser _delegate = new EventUser();
        private EventUser _delegator = new EventUser();
        /// <summary>
        /// The delegation statuses are kept beside the users rather than inside EventUser. They are
        /// written as the DelegationStatus child of the matching Delegate or Delegator element.
        /// </summary>
        private DelegationStatuses _delegateStatus = DelegationStatuses.Unknown;
        private DelegationStatuses _delegatorStatus = DelegationStatuses.Unknown;

        public EventUserSettingsResponse()
        { }

        public EventUserSettingsResponse(string requestId, EventResult result)
        {
            _requestId = requestId;
            _result = result;
        }

        public UserStatuses UserStatus
        {
            get => _userStatus;
            set => _userStatus = value;
        }

        public UserPermissions UserPermissions
        {
            get => _userPermissions;
            set => _userPermissions = value;
        }

        public EventUser Delegate
        {
            get => _delegate;
            set => _delegate = value;
        }

        public EventUser Delegator
        {
            get => _delegator;
            set => _delegator = value;
        }

        public DelegationStatuses DelegateStatus
        {
            get => _delegateStatus;
            set => _delegateStatus = value;
        }

        public DelegationStatuses DelegatorStatus
        {
            get => _delegatorStatus;
            set => _delegatorStatus = value;
        }

        public EventResult Result => _result;

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.UserSettingsResponse;

        public string RequestId => _requestId;

        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Using the XmlSerializer demands to set these. So do nothing in the setter.")]
        public string SessionKey
        {
            get => string.Empty;
            set { }
        }

        public bool IsEncrypted => true;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("UserSettingsResponse");
            // The invariant culture keeps the attribute as "1.0" under any current culture.
            // FromXml never reads this attribute back.
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);

            writer.WriteStartElement("Result");
            writer.WriteAttributeString("ResultCode", ((int)_result.Result).ToString());
            // Text is omitted when null or empty, and FromXml turns a missing Text into
            // string.Empty. A null ResultText therefore comes back as an empty string.
            if (!string.IsNullOrEmpty(_result.ResultText))
            {
                writer.WriteAttributeString("Text", _result.ResultText);
            }
            // The subject becomes the text content of Result. A null subject writes no text and
            // reads back as an empty string.
            writer.WriteString(_result.ResultSubject);
            writer.WriteEndElement();

            writer.WriteStartElement("Settings");

            if (_userStatus != UserStatuses.Unknown)
            {
                // The enum is cast to short, so a status with value 2 is written as "2". FromXml
                // parses it back with short.Parse and casts it to UserStatuses.
                writer.WriteElementString("UserStatus", ((short)_userStatus).ToString());
            }

            writer.WriteElementString("UserPermissions", ((int)_userPermissions).ToString());

            // Each user block writes Id as an attribute in the Guid's default hyphenated form,
            // which the Guid constructor in FromXml parses back.
            if (_delegate != null)
            {
                writer.WriteStartElement("Delegate");
                writer.WriteAttributeString("Id", _delegate.Id.ToString());
                writer.WriteElementString("DisplayName", _delegate.DisplayName);
                writer.WriteElementString("DelegationStatus", ((short)_delegateStatus).ToString());
                writer.WriteEndElement();
            }

            if (_delegator != null)
            {
                writer.WriteStartElement("Delegator");
                writer.WriteAttributeString("Id", _delegator.Id.ToString());
                writer.WriteElementString("DisplayName", _delegator.DisplayName);
                writer.WriteElementString("DelegationStatus", ((short)_delegatorStatus).ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            // MoveToContent skips any leading declaration or whitespace so ReadStartElement lands
            // on the root element. The loop then runs until the root's end tag, which
            // ReadEndElement consumes.
            reader.MoveToContent();
            reader.ReadStartElement("UserSettingsResponse");
            string s;
            string delegateId;
            string delegatorId;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "Result":
                        // A missing or empty ResultCode leaves the previous result code untouched,
                        // while Text and the subject are always overwritten.
                        s = reader.GetAttribute("ResultCode");
                        if (!string.IsNullOrEmpty(s))
                        {
                            _result.Result = (EventResults)int.Parse(s);
                        }

                        _result.ResultText = reader.GetAttribute("Text") ?? string.Empty;
                        _result.ResultSubject = reader.ReadElementContentAsString();
                        break;
                    case "Settings":
                        // An empty <Settings/> has no end tag to consume, so one Read steps past
                        // it and continue returns to the outer loop. Otherwise the inner loop runs
                        // up to </Settings>, and the Read after that loop consumes the end tag.
                        if (reader.IsEmptyElement) { reader.Read(); continue; }
                        reader.ReadStartElement("Settings");
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case "UserStatus":
                                    _userStatus = (UserStatuses)short.Parse(reader.ReadElementString("UserStatus"));
                                    break;
                                case "UserPermissions":
                                    _userPermissions = (UserPermissions)int.Parse(reader.ReadElementString("UserPermissions"));
                                    break;
                                case "Delegate":
                                    // A fresh EventUser replaces the old one, so a DisplayName
                                    // missing from this element cannot carry over from earlier
                                    // data. An absent Id leaves the Id as the new EventUser sets
                                    // it.
                                    _delegate = new EventUser();
                                    delegateId = reader.GetAttribute("Id");
                                    if (!string.IsNullOrEmpty(delegateId))
                                    {
                                        _delegate.Id = new Guid(delegateId);
                                    }
                                    reader.ReadStartElement("Delegate");
                                    while (reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        switch (reader.Name)
                                        {
                                            case "DisplayName":
                                                _delegate.DisplayName = reader.ReadElementContentAsString();
                                                break;
                                            case "DelegationStatus":
                                                // Parsed as a short to mirror the short cast in
                                                // ToXml; a non-numeric value makes short.Parse
                                                // throw.
                                                _delegateStatus = (DelegationStatuses)short.Parse(reader.ReadElementContentAsString());
                                                break;
                                            default:
                                                reader.Skip();
                                                break;
                                        }
                                    }
                                    // After the child loop the reader sits on </Delegate>.
                                    // ReadEndElement consumes it before the Settings loop inspects
                                    // the next sibling.
                                    reader.ReadEndElement();
                                    break;
                                case "Delegator":
                                    // Read the same way as Delegate, but into _delegator and
                                    // _delegatorStatus.
                                    _delegator = new EventUser();
                                    delegatorId = reader.GetAttribute("Id");
                                    if (!string.IsNullOrEmpty(delegatorId))
                                    {
                                        _delegator.Id = new Guid(delegatorId);
                                    }
                                    reader.ReadStartElement("Delegator");
                                    while (reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        switch (reader.Name)
                                        {
                                            case "DisplayName":
                                                _delegator.DisplayName = reader.ReadElementContentAsString();
                                                break;
                                            case "DelegationStatus":
                                                _delegatorStatus = (DelegationStatuses)short.Parse(reader.ReadElementContentAsString());
                                                break;
                                            default:
                                                reader.Skip();
                                                break;
                                        }
                                    }
                                    reader.ReadEndElement();
                                    break;
                                default:
                                    reader.Skip();
                                    break;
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
    }
}
