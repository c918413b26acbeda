using System;
using System.IO;
using System.Text;
using System.Xml;
using CareEvent.EventCommunication.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zentevik.Platform;


namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// A class for handling all translations from Objects to <see cref="byte"/> buffers to <see cref="XmlDocument"/>s and anything in between.
    /// </summary>
    public class EventInfoParser
    {
        /// <summary>
        /// Controls the <see cref="XmlReaderSettings"/> applied in this <see cref="EventInfoParser"/>.
        /// <para/>
        /// CareTouch requires a specific set of these settings to function properly when parsing.
        /// </summary>
        public XmlReaderSettings XmlReadSettings { get; } = XmlHelper.InteroperabilityReaderSettings;

        /// <summary>
        /// Controls the <see cref="XmlWriterSettings"/> applied in this <see cref="EventInfoParser"/>.
        /// <para/>
        /// CareTouch requires a specific set of these settings to function properly when parsing.
        /// </summary>
        public XmlWriterSettings XmlWriteSettings { get; } = XmlHelper.InteroperabilityWriterSettings;

        /// <summary>
        /// Shared by every encrypt, decrypt, hash and message-encryption call on this instance;
        /// replacing it through UpdateKey affects all later calls.
        /// </summary>
        private byte[] _encryptionKeyBytes;

        /// <summary>
        /// Matching ignores case, so an element named "pingrequest" still maps to its enum member;
        /// an unknown name throws and is caught by the caller.
        /// </summary>
        private static T Parse<T>(string value) => (T)Enum.Parse(typeof(T), value, true);

        /// <summary>
        /// Never throws; on failure the result is null and the exception is handed back to the
        /// caller instead.
        /// </summary>
        private bool TryGetJsonObject<T>(string jsonStr, out IJsonEventMessage resultingObject, out Exception exception)
            where T : IJsonEventMessage
        {
            try
            {
                resultingObject = JsonConvert.DeserializeObject<T>(jsonStr);
            }
            catch (Exception ex)
            {
                exception = ex;
                resultingObject = null;
                return false;
            }

            exception = null;
            return true;
        }

        /// <summary>
        /// Fills the caller's already created object in place, so on failure it may be left partly
        /// populated.
        /// </summary>
        private bool TryGetXmlObject(byte[] messageData, IXmlConvertible resultingObject, out Exception exception)
        {
            try
            {
                using(MemoryStream stream = new MemoryStream(messageData))
                using(XmlReader reader = XmlReader.Create(stream, XmlReadSettings))
                {
                    resultingObject.FromXml(reader);
                }
            }
            catch(Exception ex)
            {
                exception = ex;
                return false;
            }

            exception = null;
            return true;
        }

        /// <summary>
        /// Only the first element's name is read, so the root element name must match an
        /// EventMessages member.
        /// </summary>
        private EventMessages ExtractXmlMessageType(byte[] messageData, out Exception exception)
        {
            exception = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(messageData))
                using (XmlReader reader = XmlReader.Create(stream, XmlReadSettings))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            return Parse<EventMessages>(reader.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Returned with the exception set when no element is found or parsing fails; callers
            // check the exception rather than this value.
            return unchecked((EventMessages)(-1));
        }

        private EventMessages ExtractJsonMessageType(string jsonStr, out Exception exception)
        {
            exception = null;
            try
            {
                // The "Type" field must hold the numeric enum value; a missing field or
                // non-integer value throws and is reported through the exception.
                return (EventMessages)JObject.Parse(jsonStr).GetValue(EventMessageTypeField).ToObject<int>();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            return unchecked((EventMessages)(-1));
        }

        private const string EventMessageTypeField = "Type";

        /// <summary>
        /// Four length bytes followed by one flags byte.
        /// </summary>
        private const int MessageHeaderSize = 5;

        private const string Dash = "-";

        /// <summary>
        /// Creates a new <see cref="EventInfoParser"/> using the given key.
        /// </summary>
        /// <param name="key">Cannot be null.</param>
        public EventInfoParser(string key)
            :this(ConversionHelper.ToByteArray(key, false))
        {
        }

        /// <summary>
        /// Creates a new <see cref="EventInfoParser"/> using the given key.
        /// </summary>
        /// <param name="keyBytes">Cannot be null.</param>
        public EventInfoParser(byte[] keyBytes)
        {
            _encryptionKeyBytes = keyBytes;
        }

        #region encryption

        /// <summary>
        /// Changes the key used for this <see cref="EventInfoParser"/>.
        /// </summary>
        /// <remarks>
        ///  This is done manually to prevent any memory reference from being given out while encrypting and decrypting.
        /// </remarks>
        /// <param name="keyBytes">Cannot be null.</param>
        public void UpdateKey(byte[] keyBytes)
        {
            _encryptionKeyBytes = keyBytes;
        }

        /// <summary>
        /// Encrypts a string using the given key.
        /// </summary>
        /// <param name="data">Cannot be null.</param>
        /// <returns>An encrypted, base64-encoded representation of the data given.</returns>
        public string Encrypt(string data)
        {
            // The plaintext is UTF-8 encoded before encryption and the ciphertext is returned as
            // base64, so Decrypt expects that same form.
            return Convert.ToBase64String(LegacyCryptoHelper.Encrypt(Encoding.UTF8.GetBytes(data), _encryptionKeyBytes));
        }

        /// <summary>
        /// Decrypts a string using the given key.
        /// </summary>
        /// <param name="data">Cannot be null.</param>
        /// <returns>A decrypted representation of the encrypted data string.</returns>
        public string Decrypt(string data)
        {
            // Any failure, such as invalid base64 or a wrong key, is swallowed and reported only
            // as an empty string, which cannot be told apart from an encrypted empty string.
            try
            {
                var bytes = Convert.FromBase64String(data);
                var outBytes = LegacyCryptoHelper.Decrypt(bytes, 0, bytes.Length, _encryptionKeyBytes);
                return Encoding.UTF8.GetString(outBytes);
            }
            catch
            {
                // ignored
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a session key, calculated off the given login challenge and the key used in this <see cref="EventInfoParser"/>.
        /// </summary>
        /// <param name="challengeKey">Cannot be null.</param>
        /// <returns>A <see cref="string"/> containing the session key.</returns>
        public string GetSessionKey(string challengeKey)
        {
            // The challenge is hashed with the current key and rendered as hex with the dashes
            // removed, giving one unbroken hex string.
            return ConversionHelper.ToHexString(LegacyCryptoHelper.Hash(ConversionHelper.ToByteArray(challengeKey, false), _encryptionKeyBytes), true).Replace(Dash, string.Empty);
        }

        #endregion

        #region Translation

        /// <summary>
        /// Accepts any event object that implements <see cref="IEventMessage"/> and outputs the parsed values as a <see cref="byte"/> buffer.
        /// <para/>
        /// The given object's type is determined by the <see cref="IEventMessage.MessageType"/>.
        /// </summary>
        /// <param name="message">The object  to be written to a buffer.</param>
        /// <param name="includeMessageSize">
        /// Whether or not to include the 4-byte message Length value.
        /// </param>
        /// <returns>A <see cref="byte"/> buffer with a message header containing the size and flags, followed by the serialized message content.</returns>
        public byte[] GetEventObjectBinary(IEventMessage message, bool includeMessageSize = true)
        {
            EventMessagePropertyBits messageContentFlags = new EventMessagePropertyBits();

            byte[] messageContents;
            // XML messages leave the JSON flag clear; anything else is serialized as JSON and
            // flagged so the receiver knows how to parse it.
            if (message is IXmlEventMessage xmlMessage)
            {
                messageContents = GetEventObjectXml(xmlMessage);
            }
            else
            {
                messageContentFlags |= EventMessagePropertyBits.IsJson;

                var json = JsonConvert.SerializeObject(message);
                messageContents = Encoding.UTF8.GetBytes(json);
            }

            // Encryption is applied after serialization, so the flag byte stays readable and tells
            // the receiver to decrypt before parsing.
            if(message.IsEncrypted)
            {
                messageContents = LegacyCryptoHelper.Encrypt(messageContents, _encryptionKeyBytes);
                messageContentFlags |= EventMessagePropertyBits.IsEncrypted;
            }

            // The size counts the flag byte and, when included, the four length bytes themselves;
            // a 100-byte body gives 101 without the length prefix or 105 with it.
            var messageSize = messageContents.Length + 1;
            if (includeMessageSize)
                messageSize = messageContents.Length + MessageHeaderSize;

            var bufferSize = messageSize;
            var byteBuffer = new byte[bufferSize];
            // The length is written in the platform's byte order as given by BitConverter, which
            // both ends must share.
            if (includeMessageSize)
            {
                // Append the message length
                Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, byteBuffer, 0, 4);
                // Append the Message Header
                byteBuffer[4] = (byte)messageContentFlags;
                // Append the Message contents
                Buffer.BlockCopy(messageContents, 0, byteBuffer, MessageHeaderSize, messageContents.Length);
            }
            else
            {
                // Append the Message Header
                byteBuffer[0] = (byte)messageContentFlags;
                // Append the Message contents
                Buffer.BlockCopy(messageContents, 0, byteBuffer, 1, messageContents.Length);
            }

            return byteBuffer;
        }

        /// <summary>
        /// Translates a given <see cref="IXmlConvertible"/> object into a byte buffer.
        /// </summary>
        /// <param name="message">The message to be translated.</param>
        /// <returns>A <see cref="byte"/> buffer containing the translated XML data from the given object.</returns>
        public byte[] GetEventObjectXml(IXmlConvertible message)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, XmlWriteSettings))
                {
                    message.ToXml(writer);
                }
                // The writer is disposed first so its buffered output is flushed into the stream
                // before the bytes are copied.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns an <see cref="IXmlConvertible"/> of the given type created from the buffer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlBytes">The byte buffer containing the XML data to be translated into the object. Cannot be null.</param>
        /// <param name="exception"><see langword="out"/>: The exception thrown if the conversion fails.</param>
        /// <returns>An object of type <typeparamref name="T"/>.</returns>
        public T GetObjectFromXml<T>(byte[] xmlBytes, out Exception exception)
            where T : IXmlConvertible
        {
            // T must have a public parameterless constructor, or the instance cannot be created.
            var message = (T)Activator.CreateInstance(typeof(T));
            if (TryGetXmlObject(xmlBytes, message, out exception))
                return message;

            return default(T);
        }

        /// <summary>
        /// Returns a <see cref="IEventMessage"/> object as determined by the given message buffer.
        /// This object may come in either JSON or XML formats.
        /// </summary>
        /// <param name="messageData">A message buffer containing the message contents in XML or JSON format.</param>
        /// <param name="exception"><see langword="out"/>: The exception thrown if the conversion fails.</param>
        /// <returns>A type that implements <see cref="IEventMessage"/> that has been populated with the data contained in the buffer.</returns>
        public IEventMessage GetEventObject(byte[] messageData, out Exception exception)
        {
            // The input must start with the flag byte and carry no length prefix, so a length
            // prefix added by GetEventObjectBinary has to be stripped beforehand.
            byte[] rawData = ProcessMessageBlock(messageData, out bool isJson, out exception);
            if (exception != null)
                return null;

            IEventMessage message;
            // The JSON flag decides both how the type is read and which factory is used; a wrong
            // flag makes parsing fail.
            if (isJson)
            {
                string jsonStr = Encoding.UTF8.GetString(rawData);
                EventMessages messageType = ExtractJsonMessageType(jsonStr, out exception);
                if (exception != null)
                    return null;
                message = GetJsonEventObject(jsonStr, messageType, out exception);
            }
            else
            {
                EventMessages messageType = ExtractXmlMessageType(rawData, out exception);
                if (exception != null)
                    return null;

                message = GetXmlEventObject(rawData, messageType, out exception);
            }

            return message;
        }

        /// <summary>
        /// Returns a <see cref="IXmlEventMessage"/> type based on the desired <paramref name="messageType"/> and populates it with the
        /// data in the given <paramref name="messageData"/> buffer.
        /// </summary>
        /// <param name="messageData">The buffer containing the XML data to instantiate the message.</param>
        /// <param name="messageType">The specific <see cref="EventMessages"/> type of the message.</param>
        /// <param name="exception"><see langword="out"/>: The exception thrown if the conversion fails.</param>
        /// <returns>An object that implements <see cref="IXmlEventMessage"/> as defined by the <paramref name="messageType"/> and populated with the contained data.</returns>
        public IEventMessage GetXmlEventObject(byte[] messageData, EventMessages messageType, out Exception exception)
        {
            exception = null;
            IEventMessage eventMessage;
            // Only the types listed here can be read from XML; any other type, including JSON-only
            // ones, gives null with no exception set.
            switch (messageType)
            {
                case EventMessages.LockdownAuthenticationRequest: eventMessage = new EventAuthenticationRequest(); break;
                case EventMessages.MyAssignmentsRequest: eventMessage = new GetMyAssignmentsRequest(); break;
                case EventMessages.GetDelegatesRequest: eventMessage = new GetAvailableDelegatesRequest(); break;
                case EventMessages.LockdownAccessRequest: eventMessage = new EventLockdownAccessRequest(); break;
                case EventMessages.PingRequest: eventMessage = new EventPingRequest(); break;
                case EventMessages.LogRequest: eventMessage = new EventLogRequest(); break;
                case EventMessages.SettingsRequest: eventMessage = new EventSettingsRequest(); break;
                case EventMessages.AudioSyncRequest: eventMessage = new AudioSyncRequest(); break;
                case EventMessages.GetAudioFileRequest: eventMessage = new GetAudioFileRequest(); break;
                case EventMessages.SettingsUpdate: eventMessage = new EventUserSettingsUpdate(); break;
                case EventMessages.LockdownAuthenticationResponse: eventMessage = new EventAuthenticationResponse(); break;
                case EventMessages.StatusUpdate: eventMessage = new EventStatusUpdate(); break;
                case EventMessages.StatusReply: eventMessage = new EventStatusResponse(); break;
                case EventMessages.MyAssignmentsResponse: eventMessage = new GetMyAssignmentsResponse(); break;
                case EventMessages.GetDelegatesResponse: eventMessage = new GetAvailableDelegatesResponse(); break;
                case EventMessages.LockdownAccessResponse: eventMessage = new EventLockdownAccessResponse(); break;
                case EventMessages.PingReply: eventMessage = new EventPingResponse(); break;
                case EventMessages.LogReply: eventMessage = new EventLogResponse(); break;
                case EventMessages.SettingsReply: eventMessage = new EventSettingsResponse(); break;
                case EventMessages.AudioSyncResponse: eventMessage = new AudioSyncResponse(); break;
                case EventMessages.GetAudioFileResponse: eventMessage = new GetAudioFileResponse(); break;
                case EventMessages.UserSettingsResponse: eventMessage = new EventUserSettingsResponse(); break;
                case EventMessages.EventInfoXml: eventMessage = new EventInfo(); break;
                case EventMessages.Error: eventMessage = new EventErrorResponse(); break;
                case EventMessages.Chat: eventMessage = new ChatMessage(); break;
                case EventMessages.ChatStatus: eventMessage = new ChatMessageUpdate(); break;
                case EventMessages.GetUsersRequest: eventMessage = new GetUsersRequest(); break;
                case EventMessages.GetUsersResponse: eventMessage = new GetUsersResponse(); break;
                case EventMessages.ProviderNoteLocationsRequest: eventMessage = new GetProviderNoteLocationsRequest(); break;
                case EventMessages.ProviderNoteLocationsResponse: eventMessage = new GetProviderNoteLocationsResponse(); break;
                case EventMessages.Generic: eventMessage = new GenericRequest(); break;
                case EventMessages.NetworkTopologyResponse: eventMessage = new TopologyResponse(); break;
                case EventMessages.GetBedsResponse: eventMessage = new BedInfoResponse(); break;
                case EventMessages.GetUnitsResponse: eventMessage = new UnitInfoResponse(); break;
                case EventMessages.ResyncEventsResponse: eventMessage = new SyncEventsResponse(); break;
                case EventMessages.ResyncChatMessagesResponse: eventMessage = new SyncMessagesResponse(); break;
                case EventMessages.CareGroupDetailsResponse: eventMessage = new GroupDetailsResponse(); break;
                case EventMessages.PatientEventsRequest: eventMessage = new PatientEventsRequest(); break;
                case EventMessages.PatientEventsResponse: eventMessage = new PatientEventsResponse(); break;
                default: return null;
            }

            // Returns null on a parse failure, with the cause left in the exception.
            if (eventMessage is IXmlEventMessage message &&
                TryGetXmlObject(messageData, message, out exception))
            {
                return eventMessage;
            }

            return null;
        }

        /// <summary>
        /// Returns a <see cref="IJsonEventMessage"/> type based on the desired <paramref name="messageType"/> and populates it with the 
        /// data in the given <paramref name="jsonString"/> buffer.
        /// </summary>
        /// <param name="jsonString">The buffer containing the JSON data to instantiate the message.</param>
        /// <param name="messageType">The specific <see cref="EventMessages"/> type of the message.</param>
        /// <param name="exception"><see langword="out"/>: The exception thrown if the conversion fails.</param>
        /// <returns>An object that implements <see cref="IJsonEventMessage"/> as defined by the <paramref name="messageType"/> and populated with the contained data.</returns>
        public IEventMessage GetJsonEventObject(string jsonString, EventMessages messageType, out Exception exception)
        {
            exception = null;
            // Only these types are read from JSON; unlisted types return null with no exception.
            switch (messageType)
            {
                case EventMessages.StaffAssignmentsGetRequest: TryGetJsonObject<StaffAssignmentsGetRequest>(jsonString, out IJsonEventMessage getAssignmentsReq, out exception); return getAssignmentsReq;
                case EventMessages.StaffAssignmentsClearRequest: TryGetJsonObject<StaffAssignmentsClearRequest>(jsonString, out IJsonEventMessage dischargeReq, out exception); return dischargeReq;
                case EventMessages.StaffAssignmentsUpdateRequest: TryGetJsonObject<StaffAssignmentsUpdateRequest>(jsonString, out IJsonEventMessage updateAssignmentsReq, out exception); return updateAssignmentsReq;
                case EventMessages.StaffAssignmentsResponse: TryGetJsonObject<StaffAssignmentsResponse>(jsonString, out IJsonEventMessage assignmentsResponse, out exception); return assignmentsResponse;
                case EventMessages.LocationSettingsGetRequest: TryGetJsonObject<LocationSettingsGetRequest>(jsonString, out IJsonEventMessage locationSettingsReq, out exception); return locationSettingsReq;
                case EventMessages.LocationSettingsResponse: TryGetJsonObject<LocationSettingsResponse>(jsonString, out IJsonEventMessage locationSettingsRes, out exception); return locationSettingsRes;
                case EventMessages.NeolookVideoGetRequest: TryGetJsonObject<NeolookVideoGetRequest>(jsonString, out IJsonEventMessage neolookReq, out exception); return neolookReq;
                case EventMessages.NeolookVideoResponse: TryGetJsonObject<NeolookVideoResponse>(jsonString, out IJsonEventMessage neolookRes, out exception); return neolookRes;
                case EventMessages.ChangePasswordRequest: TryGetJsonObject<ChangePasswordRequest>(jsonString, out IJsonEventMessage changePasswordReq, out exception); return changePasswordReq;
                case EventMessages.ChangePasswordResponse: TryGetJsonObject<ChangePasswordResponse>(jsonString, out IJsonEventMessage changePasswordRes, out exception); return changePasswordRes;
                default: return null;
            }
        }

        /// <summary>
        /// Parses a message block and returns the inner message as plain bytes.
        /// </summary>
        /// <param name="messageBlock">A message block.</param>
        /// <param name="isJson"><see langword="out"/>: Determines whether the translated message buffer is XML or JSON.</param>
        /// <param name="exception"><see langword="out"/>: The exception thrown if the conversion fails.</param>
        /// <returns>A buffer containing the message contents inside.</returns>
        public byte[] ProcessMessageBlock(byte[] messageBlock, out bool isJson, out Exception exception)
        {
            // An empty buffer throws here rather than being reported through the exception.
            byte messageFlags = messageBlock[0];
            byte[] data = null;
            exception = null;
            isJson = false;

            if (ConversionHelper.IsFlagOn((EventMessagePropertyBits)messageFlags, EventMessagePropertyBits.IsJson))
            {
                isJson = true;
            }

            if (ConversionHelper.IsFlagOn((EventMessagePropertyBits)messageFlags, EventMessagePropertyBits.IsEncrypted))
            {
                try
                {
                    // Decryption starts after the flag byte; on failure the data stays null and
                    // the cause is returned through the exception.
                    data = LegacyCryptoHelper.Decrypt(messageBlock, 1, messageBlock.Length - 1, _encryptionKeyBytes);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            else
            {
                // Unencrypted data is copied without the flag byte, so the caller gets only the
                // message body.
                data = new byte[messageBlock.Length - 1];
                Buffer.BlockCopy(messageBlock, 1, data, 0, data.Length);
            }

            return data;
        }

        /// <summary>
        /// Translates shallow referencing data from an xml string to an <see cref="IEventMessage"/>.
        /// </summary>
        public IEventMessage GetShallowMessageFromXml(string xmlMessageString)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlMessageString)))
            using (XmlReader reader = XmlReader.Create(stream, XmlReadSettings))
            {
                // Skips the declaration and whitespace so the name checked is that of the root
                // element.
                reader.MoveToContent();
                switch (reader.Name)
                {
                    case "Message":
                        return EventXmlParseHelper.ReadShallowChatMessage(reader);
                    case "Event":
                        return EventXmlParseHelper.ReadShallowEvent(reader);
                }
            }

            // Roots other than Message and Event give null; malformed XML throws instead.
            return null;
        }

        #endregion
    }
}
