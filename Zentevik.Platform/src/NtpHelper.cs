/*
 * Probes whether a host acts as an NTP server: it sends one client request over UDP to the first
 * resolved address and accepts only a full-length reply whose mode is Server. Every failure is
 * logged and returns false.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zentevik.Platform
{
    public static class NtpHelper
    {
        private enum ResponseModes : byte
        {
            Unknown = 0,
            SymmetricActive = 1,
            SymmetricPassive = 2,
            Client = 3,
            Server = 4,
            Broadcast = 5
        }

        private const int NtpPortNumber = 123;
        private const int NtpDataLength = 48;

        /// <summary>
        /// The mode is the low three bits of the first byte; 6 and 7 are not enum members and map
        /// to Unknown.
        /// </summary>
        private static ResponseModes GetResponseMode(byte[] buffer)
        {
            var mode = (ResponseModes)(buffer[0] & 7);
            return Enum.IsDefined(typeof(ResponseModes), mode) ? mode : ResponseModes.Unknown;
        }

        public static bool TestConnection(string serverNameOrIp)
        {
            try
            {
                var hosts = Dns.GetHostAddresses(serverNameOrIp);
                if (hosts == null || hosts.Length == 0)
                {
                    Log.Platform.Inform("Unable to resolve {0}.", serverNameOrIp);
                    return false;
                }

                var requestMessage = new byte[NtpDataLength];
                // 0x1B & 7 is 3, the Client mode; the remaining 47 bytes stay zero.
                requestMessage[0] = 0x1B;
                var remoteEndPoint = new IPEndPoint(hosts[0], NtpPortNumber);
                using (var client = new UdpClient())
                {
                    // One-second timeouts bound the probe; a Receive timeout throws
                    // SocketException, which the catch logs.
                    client.Client.SendTimeout = 1000;
                    client.Client.ReceiveTimeout = 1000;
                    client.Connect(remoteEndPoint);
                    client.Send(requestMessage, requestMessage.Length);
                    var response = client.Receive(ref remoteEndPoint);
                    // A reply shorter than 48 bytes is rejected before its first byte is read for
                    // the mode.
                    if (response.Length < NtpDataLength)
                    {
                        Log.Platform.Inform("The response message from {0} is invalid.", serverNameOrIp);
                        return false;
                    }

                    var responseMode = GetResponseMode(response);
                    if (responseMode != ResponseModes.Server)
                    {
                        Log.Platform.Inform("The server response indicates that {0} is not a valid time server. Response mode: {1}", serverNameOrIp, responseMode);
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                Log.Platform.Inform("Cannot connect to {0}. {1}", serverNameOrIp, exception.Message);
                return false;
            }
        }
    }
}
