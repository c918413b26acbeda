/*
 * Writes and reads, as XML, a client request that changes a user's status and delegate and
 * delegator settings. ToXml writes a UserSettingsUpdate element with a version attribute, the
 * request id, the session key and a Settings block that holds only the fields carrying a change.
 * FromXml reads the same shape back and skips elements it does not know. The two methods and the
 * properties share the same fields, so FromXml overwrites only the fields whose elements appear
 * and leaves the others as they were. A null delegate or delegator and an Unknown status mean no
 * change, which the Is*Changed, Is*Removed and *Exists members then interpret.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Client request to change status and delegation. A null Delegate or Delegator means "no
    /// change", and a user with an empty Id means "remove".
    /// </summary>
    public class EventUserSettingsUpdate : IXmlEventMessage
    {
        /// <summary>
        /// Written as "1.0" by ToXml; FromXml never reads the v attribute back.
        /// </summary>
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        /// <summary>
        /// Unknown is the default and stands for "no change", so a new instance sends no UserStatus
        /// element.
        /// </summary>
        private UserStatuses _userStatus = UserStatuses.Unknown;
        /// <summary>
        /// These start as null, unlike in the response, because null carries the "unchanged"
        /// meaning that the Is*Changed properties test.
        /// </summary>
        private EventUser _delegate;
        private EventUser _delegator;

        public EventUserSettingsUpdate()
        { }

        public EventUserSettingsUpdate(string requestId)
        {
            // RequestId has no setter, so it is set only here or by FromXml.
            _requestId = requestId;
        }

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.UserSettingsUpdate;

        public string RequestId => _requestId;

        public string SessionKey
        {
            get => _sessionKey;
            set => _sessionKey = value;
        }

        public bool IsEncrypted => true;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("UserSettingsUpdate");
            // Formatting with the invariant culture keeps the output "1.0" even where the current
            // culture uses a comma as its decimal separator.
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("SessionKey", _sessionKey);

            writer.WriteStartElement("Settings");

            // Unknown means "leave the status as it is", so it is not sent.
            if (_userStatus != UserStatuses.Unknown)
            {
                // The status goes out as its underlying short value, so an underlying value of 2
                // is written as "2". FromXml turns it back with short.Parse.
                writer.WriteElementString("UserStatus", ((short)_userStatus).ToString());
            }

            // The block is written only when a change is requested. An empty Guid Id in it asks
            // for removal.
            if (_delegate != null)
            {
                writer.WriteStartElement("Delegate");
                writer.WriteAttributeString("Id", _delegate.Id.ToString());
                writer.WriteElementString("DisplayName", _delegate.DisplayName);
                writer.WriteEndElement();
            }

            if (_delegator != null)
            {
                writer.WriteStartElement("Delegator");
                writer.WriteAttributeString("Id", _delegator.Id.ToString());
                writer.WriteElementString("DisplayName", _delegator.DisplayName);
                writer.WriteEndElement();
            }

            // Settings has to be closed before the root element, or the nesting would be wrong.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            // This skips the XML declaration and whitespace, so ReadStartElement lands on the
            // root. It throws if the root is not UserSettingsUpdate.
            reader.MoveToContent();
            reader.ReadStartElement("UserSettingsUpdate");

            // Each case must move the reader past its element, through a Read*, Skip or Read call,
            // or this loop would never end.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        _sessionKey = reader.ReadElementContentAsString();
                        break;
                    case "Settings":
                        // An empty Settings element means no changes at all. Reading it as a start
                        // element would break the loop that follows.
                        if (reader.IsEmptyElement) { reader.Read(); continue; }
                        reader.ReadStartElement("Settings");
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case "UserStatus":
                                    var sTemp1 = reader.ReadElementString("UserStatus");
                                    // short.Parse throws on text that is not numeric. Any value in
                                    // the short range is cast to the enum as it is.
                                    _userStatus = (UserStatuses)short.Parse(sTemp1);
                                    break;
                                case "Delegate":
                                    // The element's presence alone marks the delegate as changed,
                                    // even when it has no Id or DisplayName.
                                    _delegate = new EventUser();
                                    // GetAttribute has to run while the reader is still on the
                                    // start tag, before ReadStartElement moves past the
                                    // attributes. A missing or empty Id leaves the Guid empty, so
                                    // <Delegate/> gives IsDelegateRemoved true. A malformed Id
                                    // makes the Guid constructor throw.
                                    var delegateId = reader.GetAttribute("Id");
                                    if (!string.IsNullOrEmpty(delegateId))
                                    {
                                        _delegate.Id = new Guid(delegateId);
                                    }
                                    // For a self-closing element, Read steps past it. The break
                                    // leaves the switch and the Settings loop goes on with the
                                    // next sibling.
                                    if (reader.IsEmptyElement) { reader.Read(); break; }
                                    reader.ReadStartElement("Delegate");
                                    while (reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (reader.Name == "DisplayName")
                                        {
                                            _delegate.DisplayName = reader.ReadElementContentAsString();
                                        }
                                        else
                                        {
                                            // Children other than DisplayName are ignored.
                                            reader.Skip();
                                        }
                                    }
                                    // Consumes the Delegate end tag, so the Settings loop resumes
                                    // on the next sibling.
                                    reader.ReadEndElement();
                                    break;
                                case "Delegator":
                                    // Works the same way as the Delegate case: the element's
                                    // presence alone marks a change, and an empty or missing Id
                                    // means removal.
                                    _delegator = new EventUser();
                                    var delegatorId = reader.GetAttribute("Id");
                                    if (!string.IsNullOrEmpty(delegatorId))
                                    {
                                        _delegator.Id = new Guid(delegatorId);
                                    }
                                    if (reader.IsEmptyElement) { reader.Read(); break; }
                                    reader.ReadStartElement("Delegator");
                                    while (reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (reader.Name == "DisplayName")
                                        {
                                            _delegator.DisplayName = reader.ReadElementContentAsString();
                                        }
                                        else
                                        {
                                            reader.Skip();
                                        }
                                    }
                                    reader.ReadEndElement();
                                    break;
                                default:
                                    // Unknown settings are skipped whole, so newer elements do not
                                    // break parsing.
                                    reader.Skip();
                                    break;
                            }
                        }
                        // Consumes the Settings end tag.
                        reader.Read();
                        break;
                    default:
                        // Unknown top-level elements are skipped the same way.
                        reader.Skip();
                        break;
                }
            }
            // Consumes the UserSettingsUpdate end tag, leaving the reader after the message.
            reader.ReadEndElement();
        }

        public UserStatuses UserStatus
        {
            get => _userStatus;
            set => _userStatus = value;
        }

        public EventUser Delegate
        {
            get => _delegate;
            set => _delegate = value;
        }

        /// <summary>
        /// The delegate is non-null only after the Delegate setter or FromXml has assigned it.
        /// Setting it back to null withdraws the change.
        /// </summary>
        public bool IsDelegateChanged => _delegate != null;

        public EventUser Delegator
        {
            get => _delegator;
            set => _delegator = value;
        }

        /// <summary>
        /// The same null test as IsDelegateChanged, applied to the delegator.
        /// </summary>
        public bool IsDelegatorChanged => _delegator != null;

        /// <summary>
        /// A removal is also a change, so IsDelegateChanged is true whenever this is true.
        /// </summary>
        public bool IsDelegateRemoved => _delegate != null && _delegate.Id == Guid.Empty;

        /// <summary>
        /// A delegator with the empty Guid as Id asks for removal, and that still counts as a
        /// change.
        /// </summary>
        public bool IsDelegatorRemoved => _delegator != null && _delegator.Id == Guid.Empty;

        /// <summary>
        /// True only when a non-empty delegate Id is present, meaning a replacement rather than a
        /// removal or no change.
        /// </summary>
        public bool DelegateExists()
        {
            if (Delegate != null)
            {
                // new Guid() equals Guid.Empty, so this result is IsDelegateChanged and not
                // IsDelegateRemoved.
                if (!Delegate.Id.Equals(new Guid()))
                {
                    return true;
                }
            }
            return false;
        }

        public bool DelegatorExists()
        {
            if (Delegator != null)
            {
                // The same test as DelegateExists: true only for a non-null delegator whose Id is
                // not the empty Guid.
                if (!Delegator.Id.Equals(new Guid()))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
