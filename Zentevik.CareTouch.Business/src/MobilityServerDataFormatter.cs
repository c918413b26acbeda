using System;
using System.IO;
using System.Text;
using System.Xml;
using CareEvent.EventCommunication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Turns Mobility server messages into the bytes of one message block and back: a flag byte
    /// (MobileMessagePropertyBits) followed by the XML or JSON body, encrypted when flagged. The
    /// JSON and pre-4.0 choices made during lockdown are kept here for every later message.
    /// </summary>
    public class MobilityServerDataFormatter
    {
        private const string VendorName = "Zentevik.CareTouch";
        private const double ClientVersion = 4.0;
        /// <summary> The version a pre-4.0 server accepts. </summary>
        private const double Pre40ClientVersion = 3.6;
        private const string JsonTypeProperty = "Type";
        /// <summary> Four length bytes followed by one flag byte. </summary>
        private const int MessageHeaderSize = 5;

        /// <summary>
        /// The key the Mobility server and the app share, a setting: the CARETOUCH_MOBILITY_KEY
        /// environment variable, else the development key.
        /// </summary>
        private const string DefaultKey = "6E99991050AC45A0ED4506EB05EB2A827D6ABD0E21A732F0AC2CEF871C1613B0";

        private static readonly Lazy<byte[]> _keyBytes = new Lazy<byte[]>(() =>
        {
            var key = Environment.GetEnvironmentVariable("CARETOUCH_MOBILITY_KEY");
            return ConversionHelper.ToByteArray(string.IsNullOrEmpty(key) ? DefaultKey : key, false);
        });

        /// <summary>
        /// Requests go out as JSON once the server has shown (lockdown, version 3.4 or later) that it
        /// reads JSON; XML before that.
        /// </summary>
        public bool UseJsonSerialization { get; set; }

        /// <summary>
        /// Set once a server rejected the lockdown's protocol version, so the lockdown is resent
        /// with the version a pre-4.0 server accepts.
        /// </summary>
        public bool IsPre40ServerConfig { get; private set; }

        public JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings
        {
            Converters = { new GetMyBedsResponseJsonConverter() }
        };

        public void SetIsPre40Server(bool isPre40Server)
        {
            IsPre40ServerConfig = isPre40Server;
        }

        public MobileLockdownAccessRequest GetLockdownRequest()
        {
            return new MobileLockdownAccessRequest(string.Empty, VendorName,
                IsPre40ServerConfig ? Pre40ClientVersion : ClientVersion, string.Empty);
        }

        /// <summary>
        /// The session key: the server's hex challenge hashed with the shared key, as unbroken
        /// uppercase hex.
        /// </summary>
        public string GetSessionKey(string challenge)
        {
            return ConversionHelper.ToHexString(
                LegacyCryptoHelper.Hash(ConversionHelper.ToByteArray(challenge, false), _keyBytes.Value), false);
        }

        /// <summary>
        /// The type of a JSON message, from its "Type" property (the number, or its string form).
        /// </summary>
        public static MobileDeviceResponses ExtractResponseType(string jsonMessage)
        {
            var type = JObject.Parse(jsonMessage).GetValue(JsonTypeProperty, StringComparison.OrdinalIgnoreCase);
            return ParseResponseType(type?.ToString());
        }

        /// <summary>
        /// The type of an XML message: its root element's name. The reader is left on the root
        /// element, where the message's FromXml starts.
        /// </summary>
        public static MobileDeviceResponses ExtractResponseType(XmlReader reader)
        {
            reader.MoveToContent();
            return ParseResponseType(reader.Name);
        }

        private static MobileDeviceResponses ParseResponseType(string value)
        {
            return Enum.TryParse(value, true, out MobileDeviceResponses type) ? type : MobileDeviceResponses.Unknown;
        }

        /// <summary>
        /// A message as sent: [int32 length][flag byte][body], the length counting all three, the
        /// body XML or JSON as UseJsonSerialization says and encrypted when asked.
        /// </summary>
        public byte[] GetMessageBinary(IMobileDeviceRequest message, bool isEncrypted)
        {
            var flags = MobileMessagePropertyBits.None;
            byte[] body;

            if (UseJsonSerialization)
            {
                flags |= MobileMessagePropertyBits.Json;
                body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, JsonSettings));
            }
            else
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = XmlWriter.Create(stream, XmlHelper.InteroperabilityWriterSettings))
                    {
                        message.ToXml(writer);
                    }

                    body = stream.ToArray();
                }
            }

            if (isEncrypted)
            {
                flags |= MobileMessagePropertyBits.Encryption;
                body = LegacyCryptoHelper.Encrypt(body, _keyBytes.Value);
            }

            var binary = new byte[body.Length + MessageHeaderSize];
            Buffer.BlockCopy(BitConverter.GetBytes(binary.Length), 0, binary, 0, 4);
            binary[4] = (byte)flags;
            Buffer.BlockCopy(body, 0, binary, MessageHeaderSize, body.Length);
            return binary;
        }

        /// <summary>
        /// The body of a received message block ([flag byte][body], the length already taken off),
        /// decrypted when flagged; null when it cannot be decrypted.
        /// </summary>
        public byte[] GetMessageBody(byte[] messageBlock, out bool isJson)
        {
            var flags = (MobileMessagePropertyBits)messageBlock[0];
            isJson = ConversionHelper.IsFlagOn(flags, MobileMessagePropertyBits.Json);

            if (ConversionHelper.IsFlagOn(flags, MobileMessagePropertyBits.Encryption))
            {
                try
                {
                    return LegacyCryptoHelper.Decrypt(messageBlock, 1, messageBlock.Length - 1, _keyBytes.Value);
                }
                catch
                {
                    return null;
                }
            }

            var body = new byte[messageBlock.Length - 1];
            Buffer.BlockCopy(messageBlock, 1, body, 0, body.Length);
            return body;
        }
    }
}
