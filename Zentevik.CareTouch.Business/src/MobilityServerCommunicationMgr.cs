using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Text;
using System.Xml;
using CareEvent.EventCommunication.Model;
using Newtonsoft.Json;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using Zentevik.iX.MobilePhysioData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    ///     MobilityServer Communications Manager Base
    /// </summary>
    public abstract class MobilityServerCommunicationMgr : ReactiveObject, IDisposable
    {
        #region Events

        /// <summary> Subject to handle Response Messages </summary>
        private readonly Subject<IMobileDeviceResponse> _responseMessageSubject = new Subject<IMobileDeviceResponse>();

        /// <summary> Subject to handle Error Events </summary>
        private readonly Subject<MobileResultList> _errorsSubject = new Subject<MobileResultList>();

        /// <inheritdoc />
        /// <summary>
        ///     Notifies Subscribers of Error Events
        /// </summary>
        public IObservable<MobileResultList> ErrorsOccurred => _errorsSubject;

        /// <inheritdoc />
        /// <summary>
        ///     Provides methods to get updated Response Messages from the
        ///     MobilityServer
        /// </summary>
        public virtual IObservable<IMobileDeviceResponse> ResponseMessageReceived => 
            _responseMessageSubject;

        #endregion Events

        #region Threading Handling

        /// <summary>
        ///     We use the IScheduler because we want to be able to unit test this class
        /// </summary>
        private readonly IScheduler _processor;

        #endregion Threading Handling

        #region Services and Managers

        private readonly IDeviceInfoHelper _deviceInfoHelper;

        #endregion Services and Managers

        #region User Credentials

        /// <summary> The Username </summary>
        private string _username = string.Empty;

        /// <summary> The Password </summary>
        private string _password = string.Empty;

        /// <summary>
        ///     Set the User Credentials
        /// </summary>
        /// <param name="username">User's name</param>
        /// <param name="password">Password</param>
        /// <param name="forceRestart">Force the connection to restart</param>
        /// <returns>True if value changed, False if no change</returns>
        public bool SetUserInfo(string username, string password, bool forceRestart = false)
        {
            // The username and password go through different StringHelper comparisons. A change in
            // either one alone counts as a credential change.
            var credentialsChanged = !StringHelper.IsEqual(_username, username) ||
                                     !StringHelper.IsExactlyEqual(_password, password);
            if (credentialsChanged)
            {
                _username = username;
                _password = password;

            }
            // A forced restart happens even when nothing changed. The return value still reports
            // only whether the credentials changed, not whether Restart ran.
            if (credentialsChanged || forceRestart)
            {
                //restart connection
                Restart();
            }

            return credentialsChanged;
        }

        /// <summary>
        ///     Get the current user credentials
        /// </summary>
        /// <returns></returns>
        public UserCredentials GetCurrentCredentials() =>
            new UserCredentials
            {
                Username = _username,
                Password = _password
            };

        #endregion

        #region Properties

        /// <summary>
        ///     The TxnId value saved from the Lockdown response packet.
        ///     This value is required for all other REST transactions.
        /// </summary>
        public string SessionKey { get; private set; } = string.Empty;

        /// <summary>
        /// One formatter belongs to each manager. The JSON and pre-4.0 choices made during lockdown
        /// are kept on it for every later request and reply.
        /// </summary>
        protected MobilityServerDataFormatter DataFormatter { get; } = new MobilityServerDataFormatter();

        #endregion Properties

        #region Constructors/Dispose

        /// <param name="deviceInfo"></param>
        /// <param name="msgProcessor"></param>
        protected MobilityServerCommunicationMgr(
            IDeviceInfoHelper deviceInfo,
            IScheduler msgProcessor)
        {
            // Neither argument is checked here. A null scheduler fails at the first Schedule call,
            // and a null device helper fails only when a settings request is built.
            _deviceInfoHelper = deviceInfo;
            _processor = msgProcessor;
        }

        /// <summary>
        ///     Disposes of the resources (other than memory) used by the
        ///     <see cref="T:Zentevik.CareTouch.Business.MobilityServerCommunicationMgr" />.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        ///     unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Completing the subjects ends every subscription. Any parse still queued on the
            // scheduler can no longer deliver anything, because a completed Subject ignores later
            // OnNext calls.
            if (disposing)
            {
                _responseMessageSubject.OnCompleted();
                _errorsSubject.OnCompleted();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Constructors/Dispose

        #region Connection Settings properties

        /// <summary>
        ///     The mobile server host name.
        /// </summary>
        public abstract string Hostname { get; }

        /// <summary>
        ///     The mobile server host port number.
        /// </summary>
        public abstract int Port { get; }

        #endregion Connection Settings properties

        #region Connection Status Properties

        /// <summary>
        ///     The status of our connection to the MobilityServer
        /// </summary>
        [Reactive]
        public virtual ConnectionStatuses CurrentConnectionStatus { get; private set; }

        /// <summary>
        ///     Status that indicates an SSL error occurred on the connection.
        /// </summary>
        [Reactive]
        public virtual bool IsSslError { get; protected set; }

        public abstract void Start();
        public abstract void Stop();
        /// <summary>
        /// SetUserInfo calls Restart whenever the credentials change or a restart is forced.
        /// </summary>
        public abstract void Restart();

        #endregion Connection Status Properties

        #region Message Methods


        /// <summary>
        ///     Send a message to the MS.
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <param name="isEncrypted">Whether the message should be encrypted</param>
        /// <returns>True if success</returns>
        public abstract bool SendMessage(IMobileDeviceRequest message,
            bool isEncrypted = true);

        /// <summary>
        ///     Process a response message from the Mobility Server (outside of Open, Close)
        /// </summary>
        /// <param name="messageBytes">The message data</param>
        /// <param name="isJson">Indicator for Json deserialization</param>
        protected void ProcessResponseMessage(byte[] messageBytes, 
            bool isJson = false)
        {
            // Parsing and every publish it triggers run on the injected scheduler, so subscribers
            // are called there and not on the thread that received the bytes. The lambda captures
            // the array reference, so the caller must not refill that buffer before the scheduled
            // work runs.
            Scheduler.Schedule(_processor, () => { ParseAndHandleMessageData(messageBytes, isJson); });
        }

        /// <summary>
        ///     Update the connection status from the client (TLS or SignalR)
        /// </summary>
        /// <param name="connectionStatus">New connection status</param>
        protected void UpdateConnectionStatus(ConnectionStatuses connectionStatus)
        {
            // Use the schedule in case the status change is coming from a background thread
            Scheduler.Schedule(_processor, _ => { CurrentConnectionStatus = connectionStatus; });
        }

        /// <summary>
        ///     Send a ping request for round-trip message monitoring
        /// </summary>
        protected void SendPingRequest()
        {
            // Pings carry an empty request id and go unencrypted, so they depend only on
            // SessionKey.
            var ping = new MobilePingRequest(string.Empty, 
                SessionKey);
            SendMessage(ping, false);
        }
        
        /// <summary>
        ///     Send the lockdown message indicating that we are ready for some BedView action
        /// </summary>
        protected void SendLockdownRequest()
        {
            // The lockdown goes out unencrypted because SessionKey is only derived from its
            // reply's challenge. The same path resends it after the pre-4.0 fallback.
            var request = DataFormatter.GetLockdownRequest();

            // After the initial Lockdown request, always send all future requests encrypted
            SendMessage(request, false);
        }

        #endregion Message Methods

        #region Communication messages

        /// <summary>
        ///     Parse the data from a message based on whether it's JSON or not
        /// </summary>
        /// <param name="messageBytes">Data to parse</param>
        /// <param name="isJson">Whether the data is JSON</param>
        private void ParseAndHandleMessageData(byte[] messageBytes, bool isJson = false)
        {
            // Errors are gathered across the whole parse and published once, as a single list, at
            // the end. A null payload becomes one UnexpectedError and publishes no response.
            var errorList = new MobileResultList();

            if (messageBytes == null)
            {
                errorList.Add(new MobileResult { ResultCode = MobileResultCodes.UnexpectedError });
            }
            // Handle messages where the response was received as a JSON string
            else if (isJson)
            {
                try
                {
                    var msgDataString = Encoding.UTF8.GetString(messageBytes);
                    
                    // A response type with no case in this switch produces neither a published
                    // response nor an error, because the list stays empty. The XML switch below
                    // handles fewer types than this one.
                    var responseType = MobilityServerDataFormatter.ExtractResponseType(msgDataString);
                    switch (responseType)
                    {
                        case MobileDeviceResponses.LockdownAccessResponse:
                        {
                            var response = JsonDeserialize<MobileLockdownAccessResponse>(msgDataString);
                            ProcessLockdownResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.SettingsResponse:
                        {
                            var response = JsonDeserialize<MobileSettingsResponse>(msgDataString);
                            ProcessSettingsResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.AuthenticateResponse:
                        {
                            var response = JsonDeserialize<MobileAuthenticationResponse>(msgDataString);
                            ProcessAuthResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.IdentifyResponse:
                        {
                            var response = JsonDeserialize<MobileIdentificationResponse>(msgDataString);
                            ProcessIdentifyResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.GetMyBedsResponse:
                        {
                            var response = JsonDeserialize<MobileGetMyBedsResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.AssignBedsResponse:
                        {
                            var response = JsonDeserialize<MobileAssignBedsResponse>(msgDataString);
                            ProcessAssignBedsResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.SubscribeToBedsResponse:
                        {
                            var response = JsonDeserialize<MobileSubscribeToBedsResponse>(msgDataString);
                            ProcessSubscribeResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.PhysioDataResponse:
                        {
                            var response = JsonDeserialize<MobilePhysioDataResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.PhysioConfigResponse:
                        {
                            var response = JsonDeserialize<MobilePhysioConfigResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.PatientUpdateResponse:
                        {
                            var response = JsonDeserialize<MobilePatientUpdateResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.ServiceLogResponse:
                        {
                            var response = JsonDeserialize<MobileServiceLogResponse>(msgDataString);
                            ProcessLogResponse(response);
                            break;
                        }
                        case MobileDeviceResponses.ErrorResponse:
                        {
                            var response = JsonDeserialize<MobileErrorResponse>(msgDataString);
                            // A MobileError is published as a response here and again through
                            // ErrorsOccurred once the switch ends. Subscribers therefore see the
                            // response first and the error list second.
                            errorList.Add(response.Result);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.AcknowledgeAlarmResponse:
                        {
                            var response = JsonDeserialize<MobileAcknowledgeAlarmResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.NumericControlsResponse:
                        {
                            var response = JsonDeserialize<MobileNumericControlsResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.SaveWavestripResponse:
                        {
                            var response = JsonDeserialize<MobileSaveWavestripResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                        case MobileDeviceResponses.ChangePasswordResponse:
                        {
                            var response = JsonDeserialize<MobileChangePasswordResponse>(msgDataString);
                            _responseMessageSubject.OnNext(response);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by the Process* handlers and by subscribers reacting to
                    // OnNext are also caught here. They are reported as InvalidMessage alongside
                    // real parse failures. The XML branch uses InvalidMessageResponse, so the code
                    // shows which branch failed.
                    errorList.Add(new MobileResult
                    {
                        ResultCode = MobileResultCodes.InvalidMessage,
                        ResultSubject = string.Format("{0} {1}", ex.Message, ex.StackTrace)
                    });
                }
            }
            // Handle messages where the response was received as an XML string
            else
            {
                try
                {
                    using (var memoryStream = new MemoryStream(messageBytes))
                    {
                        // The same reader is handed on, so each FromXml call continues from
                        // wherever ExtractResponseType left it. Keep the two calls on one reader
                        // and in this order.
                        using (var reader = XmlReader.Create(memoryStream, XmlHelper.InteroperabilityReaderSettings))
                        {
                            var responseType = MobilityServerDataFormatter.ExtractResponseType(reader);

                            switch (responseType)
                            {
                                case MobileDeviceResponses.LockdownAccessResponse:
                                {
                                    var response = MobileLockdownAccessResponse.FromXml(reader);
                                    ProcessLockdownResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.SettingsResponse:
                                {
                                    var response = MobileSettingsResponse.FromXml(reader);
                                    ProcessSettingsResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.AuthenticateResponse:
                                {
                                    var response = MobileAuthenticationResponse.FromXml(reader);
                                    ProcessAuthResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.IdentifyResponse:
                                {
                                    var response = MobileIdentificationResponse.FromXml(reader);
                                    ProcessIdentifyResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.GetMyBedsResponse:
                                {
                                    var response = MobileGetMyBedsResponse.FromXml(reader);
                                    _responseMessageSubject.OnNext(response);
                                    break;
                                }
                                case MobileDeviceResponses.AssignBedsResponse:
                                {
                                    var response = MobileAssignBedsResponse.FromXml(reader);
                                    ProcessAssignBedsResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.SubscribeToBedsResponse:
                                {
                                    var response = MobileSubscribeToBedsResponse.FromXml(reader);
                                    ProcessSubscribeResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.PhysioDataResponse:
                                {
                                    var response = MobilePhysioDataResponse.FromXml(reader);
                                    _responseMessageSubject.OnNext(response);
                                    break;
                                }
                                case MobileDeviceResponses.PhysioConfigResponse:
                                {
                                    var response = MobilePhysioConfigResponse.FromXml(reader);
                                    _responseMessageSubject.OnNext(response);
                                    break;
                                }
                                case MobileDeviceResponses.PatientUpdateResponse:
                                {
                                    var response = MobilePatientUpdateResponse.FromXml(reader);
                                    _responseMessageSubject.OnNext(response);
                                    break;
                                }
                                case MobileDeviceResponses.ServiceLogResponse:
                                {
                                    var response = MobileServiceLogResponse.FromXml(reader);
                                    ProcessLogResponse(response);
                                    break;
                                }
                                case MobileDeviceResponses.ErrorResponse:
                                {
                                    var response = MobileErrorResponse.FromXml(reader);
                                    errorList.Add(response.Result);
                                    _responseMessageSubject.OnNext(response);
                                    break;
                                }
                                case MobileDeviceResponses.AcknowledgeAlarmResponse:
                                {
                                    var response = MobileAcknowledgeAlarmResponse.FromXml(reader);
                                    _responseMessageSubject.OnNext(response);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorList.Add(new MobileResult
                    {
                        ResultCode = MobileResultCodes.InvalidMessageResponse,
                        ResultSubject = string.Format("{0} {1}", ex.Message, ex.StackTrace)
                    });
                }
            }

            // Nothing goes to ErrorsOccurred for a message that produced no errors, so subscribers
            // never receive an empty list.
            if (errorList.Count > 0)
            {
                _errorsSubject.OnNext(errorList);
            }
        }

        /// <summary>
        ///     Deserialize a JSON string into an object of type T
        /// </summary>
        /// <typeparam name="T">Type to deserialize into</typeparam>
        /// <param name="jsonString">JSON string</param>
        /// <returns>New object</returns>
        private T JsonDeserialize<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(
                jsonString, DataFormatter.JsonSettings);
        }

        #endregion Communication messages

        #region Message Processing Methods


        private bool SendSettingsRequest()
        {
            // Each settings request gets a fresh Guid request id, so replies cannot be matched to
            // an earlier attempt by id.
            var settings = new MobileSettingsRequest(Guid.NewGuid().ToString(), SessionKey)
            {
                DeviceId = _deviceInfoHelper.GetDeviceUniqueId()
            };

            // Non-encrypted because we only support non-encrypted credentials at this time
            return SendMessage(settings, false);
        }

        private bool SendAuthenticationRequest()
        {
            // Unlike the settings and log requests, this one is sent encrypted because it contains
            // the password.
            var user = new MobileUser { UserName = _username, Password = _password };
            var id = new MobileAuthenticationRequest(Guid.NewGuid()
                .ToString(), SessionKey, user);

            // Required for all other communication
            return SendMessage(id, true);
        }

        private bool SendIdentificationRequest()
        {
            // This uses SendMessage's default, which sends encrypted. It carries the username and
            // an empty third argument.
            var id = new MobileIdentificationRequest(Guid.NewGuid()
                .ToString(), SessionKey, string.Empty, _username);

            // Required for all other communication
            return SendMessage(id);
        }

        private void ProcessSettingsResponse(MobileSettingsResponse settings)
        {
            // Only need to track this once (when it connects)
            if (!string.IsNullOrEmpty(_username))
            {
                // If a password is required, this authenticates and sends the password. Otherwise
                // it identifies with the username alone. Either way the handshake moves on from
                // the settings reply.
                if (MobilityServerMessageHelper.IsPasswordRequired(settings))
                {
                    SendAuthenticationRequest();
                }
                else
                {
                    SendIdentificationRequest();
                }
            }

            // Notify any subscribers that we got this information
            _responseMessageSubject.OnNext(settings);
        }

        private void SendStoredLogMessages()
        {
            // We need to include logs stored within the last day. MobilityServer will only keep
            // track of logs for up to the last day, so we just hard code the minimum date here.
            var logs = CareTouchProvider.Instance.GetLogs(DateTime.Now.AddDays(-1));
            foreach (var log in logs)
            {
                // The log id is sent as the request id, and ProcessLogResponse deletes by that id
                // parsed back as a Guid. The id must survive that round trip for the stored log to
                // be removed.
                var log3Request = new MobileServiceLogRequest(log.Id.ToString(), SessionKey, log.Log);

                // Send the service log. Do not encrypt, as this is not contained in the critical
                // category of messages that need to be encrypted.
                SendMessage(log3Request, false);
            }
        }

        /// <summary>
        /// Only RequestId is examined before deleting. A reply whose RequestId does not parse as a
        /// Guid leaves the stored log in place but is still published.
        /// </summary>
        private void ProcessLogResponse(MobileServiceLogResponse logResponse)
        {
            // If the message response was successful, then delete the corresponding log from the 
            // database of stored logs. First make sure the GUID filter in the response is valid.
            if (Guid.TryParse(logResponse.RequestId, out var guid))
            {
                // Delete the log matching the request GUID
                CareTouchProvider.Instance.DeleteLog(guid);
            }

            _responseMessageSubject.OnNext(logResponse);
        }

        private void ProcessLockdownResponse(MobileLockdownAccessResponse lockdownResponse)
        {
            // Notify any subscribers that we got this information
            if (lockdownResponse.Result.ResultCode.IsOneOf(MobileResultCodes.Success,
                // If we already have a session, we will still need to fetch our assigned beds
                // which comes after the lockdown request
                MobileResultCodes.LockdownCommunicationSessionAlreadyOpen))
            {
                // This is set before any follow-up request is built, so the settings request and
                // everything after it use the format chosen here. For example, ServerVersion 3.4
                // selects JSON and 3.3 does not.
                DataFormatter.UseJsonSerialization = lockdownResponse.ServerVersion >= 3.4;

                // The session key is derived from the challenge and read by every request built
                // afterwards. It must be set before SendStoredLogMessages and SendSettingsRequest
                // run, or they would carry the old key.
                SessionKey = DataFormatter.GetSessionKey(lockdownResponse.Challenge);

                // If successful, and if the connection configuration is set to Repeater
                // mode, then send all stored service logs as well.
                if (ConnectionConfigurationMgr.Instance.PrimaryConnectionInfo.ConnectionType ==
                    ConnectionInfoType.Repeater)
                {
                    // Stored logs are sent after SessionKey is set and before the settings
                    // request, so the log requests carry the new key.
                    SendStoredLogMessages();
                }

                // Fetch our settings, which is how the server will know if we
                // will need to login
                SendSettingsRequest();
            }
            else
            {
                // Special case: We need to format with pre4.0-style serialization.
                // This occurs when the server returns a Version error even though it supports JSON
                if (lockdownResponse.Result.ResultCode == MobileResultCodes.UnsupportedProtocolVersion
                    && lockdownResponse.ServerVersion >= 3.4
                    && !DataFormatter.IsPre40ServerConfig)
                {
                    // The retry happens at most once per formatter. IsPre40ServerConfig is checked
                    // before this call, so a second UnsupportedProtocolVersion reply falls through
                    // and is reported as an error instead of looping. For example, a 3.4 server
                    // that rejects the first lockdown triggers one resend; if it rejects again,
                    // that result reaches ErrorsOccurred.
                    DataFormatter.SetIsPre40Server(true);

                    // Try again after resetting the Data Fromatter to pre-4.0 settings
                    SendLockdownRequest();
                    // Returning here means subscribers never see the rejected lockdown reply that
                    // caused the retry. They only see the reply to the resent request.
                    return;
                }

                // Lockdown failures other than the one-time retry go to ErrorsOccurred and are
                // still published as responses below.
                _errorsSubject.OnNext(new MobileResultList { lockdownResponse.Result });
            }

            _responseMessageSubject.OnNext(lockdownResponse);
        }

        private void ProcessSubscribeResponse(MobileSubscribeToBedsResponse subscribeResponse)
        {
            var errorList = new MobileResultList();
            // If Results is null the foreach throws, and the catch in ParseAndHandleMessageData
            // reports it as an invalid message. Only non-Success results are forwarded as errors,
            // but the whole reply is always published.
            foreach (var result in subscribeResponse.Results)
            {
                if (result.ResultCode != MobileResultCodes.Success)
                {
                    errorList.Add(result);
                }
            }

            if (errorList.Count > 0)
            {
                _errorsSubject.OnNext(errorList);
            }

            _responseMessageSubject.OnNext(subscribeResponse);
        }

        private void ProcessAssignBedsResponse(MobileAssignBedsResponse assignBedsResponse)
        {
            var errorList = new MobileResultList();
            // This follows the same rule as subscribe replies: failed entries are grouped into one
            // error list, and the full reply is published after it.
            foreach (var result in assignBedsResponse.Results)
            {
                if (result.ResultCode != MobileResultCodes.Success)
                {
                    errorList.Add(result);
                }
            }

            if (errorList.Count > 0)
            {
                _errorsSubject.OnNext(errorList);
            }

            _responseMessageSubject.OnNext(assignBedsResponse);
        }

        private void ProcessIdentifyResponse(MobileIdentificationResponse identityResponse)
        {
            // A failed identify is published twice, first as an error list holding just its result
            // and then as a response.
            if (identityResponse.Result.ResultCode != MobileResultCodes.Success)
            {
                _errorsSubject.OnNext(new MobileResultList { identityResponse.Result });
            }

            _responseMessageSubject.OnNext(identityResponse);
        }

        private void ProcessAuthResponse(MobileAuthenticationResponse authResponse)
        {
            // A failed sign-in is reported the same way as a failed identify: first the error,
            // then the response.
            if (authResponse.Result.ResultCode != MobileResultCodes.Success)
            {
                _errorsSubject.OnNext(new MobileResultList { authResponse.Result });
            }

            _responseMessageSubject.OnNext(authResponse);
        }

        #endregion
    }
}
