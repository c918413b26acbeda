// Stand-in for the hospital's Mobility server: one client connection. It answers each request the app sends
// (ping, lockdown, settings, authenticate or identify, change password, my beds, assign beds, subscribe,
// acknowledge, numeric controls, save wave strip) in the form it came in, XML or JSON, and pushes the subscribed
// beds' data as XML.
using System;
using System.Net.Sockets;
using CareEvent.EventCommunication.Client;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace MobilityServer
{
    internal sealed class Session
    {
        private readonly MonitoringServer _server;
        private readonly TcpClient _client;
        private readonly StandardMobileTcpCommunicator _communicator;
        private UserData _user;

        public Session(MonitoringServer server, TcpClient client)
        {
            _server = server;
            _client = client;
            Name = client.Client.RemoteEndPoint.ToString();
            _communicator = new StandardMobileTcpCommunicator(new TcpClientWrapper(client));
            _communicator.MsgBlockReceived += OnMsgBlockReceived;
            _communicator.ConnectionClosed += OnConnectionClosed;
        }

        public string Name { get; }

        public void Start() => _communicator.StartServerConnection();

        public void Push(IMobileDeviceResponse response) => _communicator.SendData(MessageCodec.Encode(response, false));

        /// <summary>
        /// Closes the socket; the receiver then reports the closed connection on its own thread, which tears the
        /// session down there (disposing the communicator from another thread can deadlock with a request being
        /// answered: each holds one of the receiver's and the communicator's locks).
        /// </summary>
        public void Disconnect() => _client.Close();

        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs args)
        {
            _server.Remove(this);
            _communicator.Dispose();
            Console.WriteLine($"{Name}: closed");
        }

        private void OnMsgBlockReceived(object sender, AsyncTcpMessageBlockReceivedEventArgs args)
        {
            if (args.Payload.Length == 0)
            {
                return;
            }

            var request = MessageCodec.Decode(args.Payload, out var isJson, out var error);
            var response = request == null ? new MobileErrorResponse(error) : Answer(request);
            _communicator.SendData(MessageCodec.Encode(response, isJson));

            // After the answer, the subscribed beds send their patient update and configuration, then their data.
            if (request is MobileSubscribeToBedsRequest subscribe && _user != null)
            {
                foreach (var subscription in subscribe.BedSubscriptions)
                {
                    _server.Feed(subscription.BedId)?.Subscribe(this, subscription.DataTypes);
                }
            }
        }

        private IMobileDeviceResponse Answer(IMobileDeviceRequest request)
        {
            switch (request)
            {
                case MobilePingRequest ping:
                    return new MobilePingResponse(ping.RequestId);
                case MobileLockdownAccessRequest lockdown:
                    return Lockdown(lockdown);
                case MobileSettingsRequest settings:
                    var settingsResponse = new MobileSettingsResponse(settings.RequestId);
                    settingsResponse.Settings.Add(new MobileSetting(MobileSettingTypes.IsAuthenticationRequired, _server.Users.PasswordRequired ? "1" : "0"));
                    settingsResponse.Settings.Add(new MobileSetting(MobileSettingTypes.AuthenticationTimeout, _server.Users.TimeoutSeconds.ToString()));
                    return settingsResponse;
                case MobileAuthenticationRequest authentication:
                    return new MobileAuthenticationResponse(authentication.RequestId, LogIn(_server.Users.Authenticate(authentication.User.UserName, authentication.User.Password, out var user), user, authentication.User.UserName));
                case MobileIdentificationRequest identification:
                    return new MobileIdentificationResponse(identification.RequestId, LogIn(_server.Users.Identify(identification.UserName, out var identified), identified, identification.UserName));
                case MobileChangePasswordRequest changePassword:
                    var changed = _server.Users.ChangePassword(changePassword);
                    Console.WriteLine($"{Name}: {changePassword.UserName} changing the password: {changed.ResultCode}");
                    return changed;
            }

            // The rest is for a logged-in user.
            if (_user == null)
            {
                return new MobileErrorResponse(new MobileResult(request.Type.ToString(), MobileResultCodes.NoAssociatedUser, "Not logged in")) { RequestId = request.RequestId };
            }

            switch (request)
            {
                case MobileGetMyBedsRequest getMyBeds:
                    return _server.GetMyBeds(_user.Username, getMyBeds.RequestId);
                case MobileAssignBedsRequest assignBeds:
                    return _server.AssignBeds(_user.Username, assignBeds);
                case MobileSubscribeToBedsRequest subscribe:
                    var subscribed = new MobileSubscribeToBedsResponse(subscribe.RequestId);
                    foreach (var subscription in subscribe.BedSubscriptions)
                    {
                        subscribed.Results.Add(_server.Feed(subscription.BedId) == null
                            ? new MobileResult(subscription.BedId, MobileResultCodes.InvalidBedId, "No such bed")
                            : new MobileResult(subscription.BedId, MobileResultCodes.Success, string.Empty));
                    }

                    return subscribed;
                case MobileAcknowledgeAlarmRequest acknowledge:
                    return Acknowledge(acknowledge);
                case MobileNumericControlsRequest numericControls:
                    var feed = _server.Feed(numericControls.BedId);
                    return feed?.NumericControls(numericControls) ?? new MobileNumericControlsResponse
                    {
                        RequestId = numericControls.RequestId,
                        Result = new MobileResult(numericControls.BedId, MobileResultCodes.BedNotFound, "No such bed")
                    };
                case MobileSaveWavestripRequest saveWavestrip:
                    return _server.SaveWavestrip(_user.Username, saveWavestrip);
                default:
                    return new MobileErrorResponse(new MobileResult(request.Type.ToString(), MobileResultCodes.UnknownMessage, "Not served here")) { RequestId = request.RequestId };
            }
        }

        /// <summary>
        /// Only a client speaking this server's Mobility protocol (client versions up to the newest it knows) gets a
        /// session: another client, such as the app trying the CareEvent protocol first, hears that it is newer.
        /// </summary>
        private IMobileDeviceResponse Lockdown(MobileLockdownAccessRequest lockdown)
        {
            if (lockdown.ClientVersion > MonitoringServer.NewestClientVersion)
            {
                Console.WriteLine($"{Name}: lockdown from {lockdown.VendorName} {lockdown.ClientVersion:F1} refused (not a Mobility client version)");
                return new MobileLockdownAccessResponse(lockdown.RequestId, MonitoringServer.ServerVersion,
                    new MobileResult("ClientVersion", MobileResultCodes.ClientNewerThanServer, $"Client version {lockdown.ClientVersion:F1} is not supported"), string.Empty);
            }

            var challenge = ConversionHelper.ToHexString(Guid.NewGuid().ToByteArray(), false);
            return new MobileLockdownAccessResponse(lockdown.RequestId, MonitoringServer.ServerVersion, new MobileResult(MobileResultCodes.Success), challenge);
        }

        private MobileResult LogIn(MobileResult result, UserData user, string username)
        {
            _user = result.ResultCode == MobileResultCodes.Success ? user : null;
            Console.WriteLine($"{Name}: log-in of \"{username}\": {(result.ResultCode == MobileResultCodes.Success ? "accepted" : "refused, " + result.ResultText)}");
            return result;
        }

        private IMobileDeviceResponse Acknowledge(MobileAcknowledgeAlarmRequest request)
        {
            var feed = _server.Feed(request.BedId);
            if (feed == null)
            {
                return new MobileAcknowledgeAlarmResponse(request.RequestId, new MobileResult(request.BedId, MobileResultCodes.AcknowledgeAlarmFailedError, "No such bed"));
            }

            feed.Acknowledge(request.AlarmIds);
            Console.WriteLine($"{Name}: {request.AlarmIds.Count} alarm(s) acknowledged on {feed.Bed.Bed.Label}");
            return new MobileAcknowledgeAlarmResponse(request.RequestId, new MobileResult(MobileResultCodes.Success));
        }
    }
}
