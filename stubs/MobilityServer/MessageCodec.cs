// Stand-in for the hospital's Mobility server: the message blocks as the app's Mobility client frames them,
// [int32 little-endian length, header included][flag byte: 1 encrypted, 2 JSON][body], read with the client's
// own formatter (its key and decryption) and the Zentevik.CareEvent.DeviceCommunication messages' XML and JSON forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace MobilityServer
{
    internal static class MessageCodec
    {
        private static readonly MobilityServerDataFormatter Formatter = new MobilityServerDataFormatter();

        /// <summary>
        /// Each request the app sends: its XML reader (none for the requests sent only as JSON) and its class.
        /// </summary>
        private static readonly Dictionary<MobileDeviceRequests, (Func<XmlReader, IMobileDeviceRequest> FromXml, Type Class)> Requests =
            new Dictionary<MobileDeviceRequests, (Func<XmlReader, IMobileDeviceRequest>, Type)>
            {
                [MobileDeviceRequests.PingRequest] = (MobilePingRequest.FromXml, typeof(MobilePingRequest)),
                [MobileDeviceRequests.LockdownAccessRequest] = (MobileLockdownAccessRequest.FromXml, typeof(MobileLockdownAccessRequest)),
                [MobileDeviceRequests.SettingsRequest] = (MobileSettingsRequest.FromXml, typeof(MobileSettingsRequest)),
                [MobileDeviceRequests.AuthenticateRequest] = (MobileAuthenticationRequest.FromXml, typeof(MobileAuthenticationRequest)),
                [MobileDeviceRequests.IdentifyRequest] = (MobileIdentificationRequest.FromXml, typeof(MobileIdentificationRequest)),
                [MobileDeviceRequests.GetMyBedsRequest] = (MobileGetMyBedsRequest.FromXml, typeof(MobileGetMyBedsRequest)),
                [MobileDeviceRequests.AssignBedsRequest] = (MobileAssignBedsRequest.FromXml, typeof(MobileAssignBedsRequest)),
                [MobileDeviceRequests.SubscribeToBedsRequest] = (MobileSubscribeToBedsRequest.FromXml, typeof(MobileSubscribeToBedsRequest)),
                [MobileDeviceRequests.AcknowledgeAlarmRequest] = (MobileAcknowledgeAlarmRequest.FromXml, typeof(MobileAcknowledgeAlarmRequest)),
                [MobileDeviceRequests.NumericControlsRequest] = (null, typeof(MobileNumericControlsRequest)),
                [MobileDeviceRequests.SaveWavestripRequest] = (null, typeof(MobileSaveWavestripRequest)),
                [MobileDeviceRequests.ChangePasswordRequest] = (null, typeof(MobileChangePasswordRequest)),
            };

        /// <summary>
        /// The request in a received block ([flag byte][body]); null, with the reason, when it can't be read.
        /// </summary>
        public static IMobileDeviceRequest Decode(byte[] block, out bool isJson, out MobileResult error)
        {
            error = null;
            var body = Formatter.GetMessageBody(block, out isJson);
            if (body == null)
            {
                error = new MobileResult(string.Empty, MobileResultCodes.UnableToDecrypt, "The message could not be decrypted");
                return null;
            }

            try
            {
                if (isJson)
                {
                    var json = Encoding.UTF8.GetString(body);
                    var type = Enum.TryParse(JObject.Parse(json).GetValue("Type", StringComparison.OrdinalIgnoreCase)?.ToString(), out MobileDeviceRequests jsonType)
                        ? jsonType : MobileDeviceRequests.Unknown;
                    if (Requests.TryGetValue(type, out var request))
                    {
                        return (IMobileDeviceRequest)JsonConvert.DeserializeObject(json, request.Class, Formatter.JsonSettings);
                    }
                }
                else
                {
                    using (var reader = XmlReader.Create(new MemoryStream(body), XmlHelper.InteroperabilityReaderSettings))
                    {
                        reader.MoveToContent();
                        if (Enum.TryParse(reader.Name, out MobileDeviceRequests type) && Requests.TryGetValue(type, out var request) && request.FromXml != null)
                        {
                            return request.FromXml(reader);
                        }
                    }
                }

                error = new MobileResult(string.Empty, MobileResultCodes.UnknownMessage, "Unknown request");
            }
            catch (Exception ex) when (ex is JsonException || ex is XmlException || ex is FormatException)
            {
                error = new MobileResult(string.Empty, isJson ? MobileResultCodes.InvalidJson : MobileResultCodes.InvalidXml, ex.Message);
            }

            return null;
        }

        /// <summary> A response as one message block, as JSON or XML, unencrypted. </summary>
        public static byte[] Encode(IMobileDeviceResponse response, bool asJson)
        {
            byte[] body;
            if (asJson)
            {
                body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response, Formatter.JsonSettings));
            }
            else
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = XmlWriter.Create(stream, XmlHelper.InteroperabilityWriterSettings))
                    {
                        response.ToXml(writer);
                    }

                    body = stream.ToArray();
                }
            }

            var block = new byte[body.Length + 5];
            Buffer.BlockCopy(BitConverter.GetBytes(block.Length), 0, block, 0, 4);
            block[4] = (byte)(asJson ? MobileMessagePropertyBits.Json : MobileMessagePropertyBits.None);
            Buffer.BlockCopy(body, 0, block, 5, body.Length);
            return block;
        }
    }
}
