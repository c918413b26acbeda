/*
 * Simulates the mobility server without any network connection. Requests passed to SendMessage are
 * answered locally, either from XML templates embedded in this assembly or from response objects
 * serialized to JSON, and the resulting bytes are handed to the base class's
 * ProcessResponseMessage. Start loads six demo beds into the known and assigned bed tables and
 * begins pairing; Stop clears those tables, stops every bed streamer and reports Disconnected.
 * Subscribe requests create or remove one DemoBedStreamer per bed, and each streamer's data flows
 * through OnProcessMessage into the same response path. A single lock guards the started and
 * disposed flags and the demo state, and after Stop or Dispose every send returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using Zentevik.Platform;
using System.IO;
using Zentevik.iX.MobilePhysioData;
using Zentevik.CareEvent.DeviceCommunication;
using CareEvent.EventCommunication.Model;
using Newtonsoft.Json;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The main class for communication.
    /// </summary>
    public class MobilityServerDemoCommunicationMgr : MobilityServerCommunicationMgr
    {
        #region Private Fields
        /// <summary>
        /// Prefix of the embedded resource names. A template file name is joined to it with a dot;
        /// for example, GetMyBedsResponse.xml becomes DemoXMLFiles.GetMyBedsResponse.xml.
        /// </summary>
        private const string DemoFilesFolder = "DemoXMLFiles";

        //Constant Response XML Files
        private const string ResponseTemporaryResponseFile = "TempResponse.xml";
        private const string LockdownAccessResponseFile = "LockdownAccessResponse.xml";
        private const string GetSettingsResponseFile = "GetSettingsResponse.xml";
        private const string IdentificationResponseFile = "IdentificationResponse.xml";
        private const string AuthenticationResponseFile = "AuthenticationResponse.xml";
        private const string GetMyBedsResponseFile = "GetMyBedsResponse.xml";
        private const string AssignBedResponseFile = "AssignBedResponse.xml";

        //Response XML template
        private const string XMLAttributeResult = "Result";
        private const string XMLAttributeResultCode = "ResultCode";
        /// <summary>
        /// Placeholder in the templates that is replaced by generated Bed or Result elements. A
        /// template without it passes through unchanged.
        /// </summary>
        private const string DynamicBedIdKey = "$$$$$";

        /// <summary>
        /// File in the user's documents folder that subscribe and assign responses are written to
        /// and then read back from. Both paths share it and run under the lock in PrepareResponse.
        /// </summary>
        private readonly string _temporaryResponseXml = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ResponseTemporaryResponseFile);

        /// <summary>
        /// Every demo bed that the GetMyBeds response lists, keyed by bed id. Start fills it and
        /// Stop empties it.
        /// </summary>
        readonly Dictionary<string, MobilePatient> _allPatientBedList = new Dictionary<string, MobilePatient>();

        private const string PhysioSubscribeResponseFile = "PhysioSubscribeResponse.xml";
        /// <summary>
        /// One running streamer per subscribed bed. The keys are also the bed ids reported in
        /// subscribe and assign responses.
        /// </summary>
        readonly Dictionary<String, DemoBedStreamer> _bedIdToStreamer = new Dictionary<string, DemoBedStreamer>();
        /// <summary>
        /// Bed ids currently assigned. Assign requests add any granted id, so this can hold ids
        /// outside the known bed table, but only known beds appear in GetMyBeds.
        /// </summary>
        readonly StringList _assignedBedList = new StringList();

        private bool _isStarted;
        private bool _isDisposed;
        /// <summary>
        /// Guards the flags and the three collections. Restart relies on Monitor being re-entrant,
        /// because it calls Stop and Start while already holding this lock.
        /// </summary>
        private readonly object _lock = new object();
        #endregion

        #region Public Properties and Events
        /// <summary>
        /// Gets the local IP Address or Name of the current device.
        /// </summary>
        public override string Hostname
        {
            // Matches the host name that the factory checks before creating this demo manager.
            get { return "mcgdemo"; }
        }

        /// <summary>
        /// Gets the Port Number
        /// </summary>
        public override int Port
        {
            get { return 0; }
        }

        #endregion

        #region Private Methods
        private void CloseConnections()
        {
            // There is no socket in the demo, so closing only reports the Disconnected status.
            UpdateConnectionStatus(ConnectionStatuses.Disconnected);
        }

        private void Connect()
        {
            // Pairing is reported before SendLockdownRequest, which is defined outside this class.
            // A lockdown request sent through SendMessage is answered from
            // LockdownAccessResponse.xml.
            UpdateConnectionStatus(ConnectionStatuses.Pairing);
            SendLockdownRequest();
        }

        private void LoadPatientBedList()
        {
            // Each of the six demo beds is added both to the known table and to the assigned list,
            // so a GetMyBeds right after Start marks all six IsAssigned=1. Dictionary.Add throws
            // on a repeated id; Start avoids this because it loads only when not started, and Stop
            // clears the table.
            String bedId = "d4489686-9874-4393-a968-8e26d31a4454";
            MobilePatient patient = new MobilePatient();
            patient.Bed.Id = bedId;
            patient.Bed.Label = "Bed1";
            patient.Bed.MobileBedLabel = "Bed1";
            patient.Info.Id = "1397cb9b-8502-4c99-9664-23cc31a3bed4"; ;
            patient.Info.DisplayName = "Avery, Nora";
            _allPatientBedList.Add(bedId, patient);
            _assignedBedList.Add(bedId);

            bedId = "ed56864a-b7ea-4e24-8d8b-173991eb4771";
            patient = new MobilePatient();
            patient.Bed.Id = bedId;
            patient.Bed.Label = "Bed2";
            patient.Bed.MobileBedLabel = "Bed2";
            patient.Info.Id = "a3e32207-1636-41e5-9cd1-2a8806136dcd";
            patient.Info.DisplayName = "Brook, Elliot";
            _allPatientBedList.Add(bedId, patient);
            _assignedBedList.Add(bedId);

            bedId = "27ecf817-2514-4b15-b92b-a5b31aeafadc";
            patient = new MobilePatient();
            patient.Bed.Id = bedId;
            patient.Bed.Label = "Bed3";
            patient.Bed.MobileBedLabel = "Bed3";
            patient.Info.Id = "51169c29-8e8a-483b-893d-1429127ec4c8";
            patient.Info.DisplayName = "Corin, Tess";
            _allPatientBedList.Add(bedId, patient);
            _assignedBedList.Add(bedId);

            bedId = "dacc7d75-0bbb-4926-88e6-20e9fb712999";
            patient = new MobilePatient();
            patient.Bed.Id = bedId;
            patient.Bed.Label = "Bed4";
            patient.Bed.MobileBedLabel = "Bed4";
            patient.Info.Id = "a6f69a86-abd4-4cc7-af27-efe13d9dc9db";
            patient.Info.DisplayName = "Dale, Ivy";
            _allPatientBedList.Add(bedId, patient);
            _assignedBedList.Add(bedId);

            bedId = "168af1f2-970e-4c1c-aa23-7ab8adf06239";
            patient = new MobilePatient();
            patient.Bed.Id = bedId;
            patient.Bed.Label = "Bed5";
            patient.Bed.MobileBedLabel = "Bed5";
            patient.Info.Id = "cdf87a6a-17b9-4ebf-a5f8-341900ef4dcb";
            patient.Info.DisplayName = "Ember, Owen";
            _allPatientBedList.Add(bedId, patient);
            _assignedBedList.Add(bedId);

            bedId = "3eb3e5b5-b510-4af9-8b52-bb1da575203d";
            patient = new MobilePatient();
            patient.Bed.Id = bedId;
            patient.Bed.Label = "Bed6";
            patient.Bed.MobileBedLabel = "Bed6";
            patient.Info.Id = "11b674d4-9f71-43b9-9b45-5c47926ff3e2";
            patient.Info.DisplayName = "Fenwick, Lila";
            _allPatientBedList.Add(bedId, patient);
            _assignedBedList.Add(bedId);
        }

        private byte[] ConstructGetMyBedResponse(string filePath)
        {
            // Loads the template, then puts one Bed element per known bed in place of the
            // placeholder. For example, if an assign request has denied Bed2, its element carries
            // IsAssigned="0" while the other five carry 1.
            byte[] response = EmbeddedResourceHelper.GetFormattedData(Assembly.GetAssembly(typeof(MobilityServerDemoCommunicationMgr)), filePath , false);
            string responseString = UTF8Encoding.UTF8.GetString(response);
 
            string contentStr = string.Empty;
            foreach (KeyValuePair<string, MobilePatient> entry in _allPatientBedList)
            {
                string bedId = entry.Key;
                MobilePatient patient = entry.Value;

                int isAssigned = 0;
                if (_assignedBedList.Contains(bedId))
                {
                    isAssigned = 1;
                }

                // Values are inserted as they are stored on the patient, and PrimaryId is written
                // empty for every bed.
                string content = StringHelper.Format("<Bed Id=\"{0}\" Label=\"{1}\" MobileBedLabel=\"{2}\" PatientId=\"{3}\" DisplayName=\"{4}\" PrimaryId=\"\" IsAssigned=\"{5}\" />", 
                    patient.Bed.Id, patient.Bed.Label, patient.Bed.MobileBedLabel, patient.Info.Id, patient.Info.DisplayName, isAssigned);

                contentStr += content;
            }

            responseString = responseString.Replace(DynamicBedIdKey, contentStr);            
            return System.Text.UTF8Encoding.UTF8.GetBytes(responseString);
        }

        private byte[] ConstructResponseXMLFilePath(string responseTemplateFile, string responseXMLFile)
        {
            // Unlike the GetMyBeds path, this one lists streamed beds rather than known beds, and
            // it passes through the temporary file before returning bytes.
            byte[] response = EmbeddedResourceHelper.GetFormattedData(Assembly.GetAssembly(typeof(MobilityServerDemoCommunicationMgr)), responseTemplateFile, false);
            string responseString = UTF8Encoding.UTF8.GetString(response);

            string bedIDDynamicString = string.Empty;
            foreach (string bedId in _bedIdToStreamer.Keys)
            {
                // Appends one Result element with ResultCode 0 per streamed bed. With streamers
                // for beds A and B, the placeholder becomes <Result
                // ResultCode="0">A</Result><Result ResultCode="0">B</Result>; with no streamers it
                // becomes empty.
                bedIDDynamicString = string.Format("{0}<{1} {2}=\"0\">{3}</{4}>", bedIDDynamicString, XMLAttributeResult, XMLAttributeResultCode, bedId, XMLAttributeResult);
            }

            responseString = responseString.Replace(DynamicBedIdKey, bedIDDynamicString);
            // Writes the filled template to the temporary file, and the returned bytes are read
            // back from that file.
            EmbeddedResourceHelper.CopyStringContent(responseXMLFile, responseString, true);

            return File.ReadAllBytes(responseXMLFile);          
        }

        private bool PrepareResponse(IMobileDeviceRequest message, string fileName)
        {
            lock (_lock)
            {
                // Rechecked under the lock because SendMessage releases it between its own check
                // and this call, so a Stop in between makes this return false.
                if (!_isDisposed && _isStarted)
                {
                    try
                    {
                        byte[] response = null;
                        // An empty file name comes from request types that SendMessage does not
                        // map. Such requests return true without any response being sent.
                        if (fileName.Length > 0)
                        {
                            string filePath = StringHelper.Format("{0}.{1}", DemoFilesFolder, fileName);
                          
                            if (message.Type == MobileDeviceRequests.GetMyBedsRequest)
                            {
                                response = ConstructGetMyBedResponse(filePath);
                            }
                            else if (message.Type == MobileDeviceRequests.SubscribeToBedsRequest)
                            {
                                MobileSubscribeToBedsRequest request = (MobileSubscribeToBedsRequest)message;

                                foreach (MobileSubscriptionInfo bedSubscription in request.BedSubscriptions)
                                {
                                    DemoBedStreamer bedStreamer;
                                    // A None data type removes and stops an existing streamer.
                                    // When no streamer exists, TryGetValue leaves bedStreamer
                                    // null, and a non-None request starts a new one. A bed already
                                    // streaming that asks again with other data types keeps its
                                    // current streamer, and a None request for a bed with no
                                    // streamer changes nothing.
                                    if (_bedIdToStreamer.TryGetValue(bedSubscription.BedId, out bedStreamer) && (bedSubscription.DataTypes == MobileDataFormats.None))
                                    {
                                        _bedIdToStreamer.Remove(bedSubscription.BedId);
                                        DisposeBedStreamer(bedStreamer);
                                    }
                                    else if ((bedStreamer == null) && (bedSubscription.DataTypes != MobileDataFormats.None))
                                    {
                                        // new bed subscription
                                        DemoBedStreamer streamer = new DemoBedStreamer(bedSubscription.BedId, bedSubscription.DataTypes);
                                        // The handler is wired before Start, so messages the
                                        // streamer raises right away reach OnProcessMessage.
                                        streamer.ProcessMessage += OnProcessMessage;
                                        _bedIdToStreamer[bedSubscription.BedId] = streamer;
                                        streamer.Start();
                                    }                                  
                                }

                                // The response is built after the subscription changes are
                                // applied, so it lists the beds streaming after this request.
                                response = ConstructResponseXMLFilePath(filePath, _temporaryResponseXml);
                            }
                            else if (message.Type == MobileDeviceRequests.AssignBedsRequest)
                            {
                                // Every streamer is stopped before the assignments are applied, so
                                // _bedIdToStreamer is empty when the response is built and the
                                // placeholder gets no Result elements.
                                DisposeBedStreamers();
                                MobileAssignBedsRequest assignRequest = (MobileAssignBedsRequest)message;

                                foreach (var assignment in assignRequest.BedAssignments)
                                {
                                    String bedId = assignment.Key;
                                    // True grants the bed and adds it once; false removes it if
                                    // present. Beds not named in the request keep their current
                                    // state.
                                    if (assignment.Value)
                                    {
                                        //grant request, check if not exist before allowing assignment
                                        if (!_assignedBedList.Contains(bedId))
                                        {
                                            _assignedBedList.Add(bedId); 
                                        }
                                    }
                                    else if (_assignedBedList.Contains(bedId))
                                    {
                                        //deny request, remove from assigned bed list
                                        _assignedBedList.Remove(bedId);
                                    }
                                }

                                response = ConstructResponseXMLFilePath(filePath, _temporaryResponseXml);
                            }
                            else
                            {
                                response = EmbeddedResourceHelper.GetFormattedData(Assembly.GetAssembly(typeof(MobilityServerDemoCommunicationMgr)), filePath, false);
                            }

                            // A null or empty response is not forwarded, but the method still
                            // returns true.
                            if (response != null && response.Length > 0)
                            {
                                ProcessResponseMessage(response, false);
                            }                       
                        }

                        // Any exception while building or forwarding lands in the catch, which
                        // leaves the lock and returns false.
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        private bool SendResponseMessage(IMobileDeviceResponse response)
        {
            lock (_lock)
            {
                if (!_isDisposed && _isStarted)
                {
                    // Response objects are serialized with Json.NET and forwarded with true as the
                    // second argument, where the XML template paths pass false.
                    string serializedContent = JsonConvert.SerializeObject(response);
                    byte[] responseBytes = UTF8Encoding.UTF8.GetBytes(serializedContent);
                    ProcessResponseMessage(responseBytes, true); 
                    return true;
                }
            }

            return false;
        }
        private void DisposeBedStreamers()
        {
            // Each streamer is disposed while the keys are enumerated, and the dictionary is
            // cleared only after the loop, because removing entries inside the loop would break
            // the enumeration.
            foreach (string id in _bedIdToStreamer.Keys)
            {
                DisposeBedStreamer(_bedIdToStreamer[id]);
            }

            _bedIdToStreamer.Clear();
        }

        private void DisposeBedStreamer(DemoBedStreamer bedStreamer)
        {
            // The handler is removed first, so a stopping streamer cannot push more data into
            // ProcessResponseMessage.
            bedStreamer.ProcessMessage -= OnProcessMessage;
            bedStreamer.Stop();
            bedStreamer.Dispose();
        }

       private void OnProcessMessage(object sender, GenericEventArgs<byte[]> args)
        {
            // Streamer data goes down the same path as the XML template responses, with false as
            // the second argument.
            ProcessResponseMessage(args.Object, false);
        }
        #endregion

        /// <summary>
        /// Sends a message to the CareEvent Server.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>Returns true if the message was handled.</returns>
        public override bool SendMessage(IMobileDeviceRequest message, bool isEncrypted = true)
        {
            lock (_lock)
            {
                // The lock is held only for this check. The requests below re-enter it through
                // PrepareResponse or SendResponseMessage.
                if (_isDisposed || !_isStarted)
                {
                    return false;
                }
            }

            string responseString = string.Empty;
            // Seven request types map to a template file and fall through to PrepareResponse.
            // Acknowledge, numeric controls and wavestrip requests are answered directly with JSON
            // objects and return from inside the switch.
            switch (message.Type)
            {
                case MobileDeviceRequests.LockdownAccessRequest:
                    responseString = LockdownAccessResponseFile;
                    break;
                case MobileDeviceRequests.SettingsRequest:
                    responseString = GetSettingsResponseFile;
                    break;
                case MobileDeviceRequests.AuthenticateRequest:
                    responseString = AuthenticationResponseFile;
                    break;
                case MobileDeviceRequests.IdentifyRequest:
                    responseString = IdentificationResponseFile;
                    break;
                case MobileDeviceRequests.AssignBedsRequest:
                    responseString = AssignBedResponseFile;
                    break;
                case MobileDeviceRequests.GetMyBedsRequest:
                    responseString = GetMyBedsResponseFile;
                    break;
                case MobileDeviceRequests.SubscribeToBedsRequest:
                    responseString = PhysioSubscribeResponseFile;
                    break;
                case MobileDeviceRequests.AcknowledgeAlarmRequest:
                    MobileAcknowledgeAlarmRequest acknowledgeRequest = (MobileAcknowledgeAlarmRequest)message;
                    DemoBedStreamer demoBedStreamer;
                    // The alarm ids are passed to the bed's streamer when one exists. The reply
                    // reports Success whether or not the bed is streamed.
                    if (_bedIdToStreamer.TryGetValue(acknowledgeRequest.BedId, out demoBedStreamer))
                    {
                        demoBedStreamer.SetAcknowledgedAlarms(acknowledgeRequest.AlarmIds);
                    }
                    MobileResult acknowlegddeResult = new MobileResult();
                    acknowlegddeResult.ResultCode = MobileResultCodes.Success;
                    MobileAcknowledgeAlarmResponse acknowledgeResponse = new MobileAcknowledgeAlarmResponse(message.RequestId, acknowlegddeResult);
                    return SendResponseMessage(acknowledgeResponse);
                case MobileDeviceRequests.NumericControlsRequest:
                    MobileNumericControlsRequest numericRequest = (MobileNumericControlsRequest)message;
                    MobileNumericControlsResponse numericResponse = new MobileNumericControlsResponse { RequestId = numericRequest.RequestId };
                    // Listing start/stop controls returns one On control with a fresh GUID id. A
                    // request for all controls returns BedNotFound with an empty list. Any other
                    // request type sends a response carrying only the request id.
                    switch (numericRequest.RequestType)
                    {
                        case MobileNumericControlRequestTypes.ListStartStopControls:
                            MobileResult result = new MobileResult();
                            result.ResultCode = MobileResultCodes.Success;
                            List<MobileNumericControl> controls = new List<MobileNumericControl>();
                            MobileNumericControl control = new MobileNumericControl()
                            {
                                ControlId = Guid.NewGuid().ToString(),
                                ControlType = MobileNumericControlControlTypes.StartStop,
                                LimitType = MobileNumericControlLimitTypes.Unknown,
                                OpState = MobileNumericControlOpStates.On,
                                Label = "Start/Stop"
                            };
                            controls.Add(control);
                            numericResponse.Controls = controls;
                            numericResponse.Result = result;
                            break;
                        case MobileNumericControlRequestTypes.All:
                            MobileResult notFoundResult = new MobileResult();
                            notFoundResult.ResultCode = MobileResultCodes.BedNotFound;
                            numericResponse.Controls = new List<MobileNumericControl>();
                            numericResponse.Result = notFoundResult;
                            break;
                    }
                    return SendResponseMessage(numericResponse);
                case MobileDeviceRequests.SaveWavestripRequest:
                    //simulate delay
                    Thread.Sleep(800);
                    // The 800 ms sleep above blocks the calling thread before the Success reply is
                    // sent.
                    MobileSaveWavestripRequest waveStripRequest = (MobileSaveWavestripRequest)message;
                    MobileResult saveWavestripResult = new MobileResult();
                    saveWavestripResult.ResultCode = MobileResultCodes.Success;
                    MobileSaveWavestripResponse saveWavestripResponse = new MobileSaveWavestripResponse { Result = saveWavestripResult, RequestId = waveStripRequest.RequestId };
                    return SendResponseMessage(saveWavestripResponse);
            }

            // Request types not listed in the switch reach here with an empty file name.
            return PrepareResponse(message, responseString);
        }

        /// <summary>
        /// Stops all communications and prepares for shutdown.
        /// </summary>
        public override void Stop()
        {
            lock (_lock)
            {
                // Stop acts only when started, so a second Stop does nothing.
                if (_isStarted)
                {
                    _isStarted = false;
                    // Clearing the bed tables lets the next Start reload them without
                    // duplicate-key errors.
                    _allPatientBedList.Clear();
                    _assignedBedList.Clear();
                    DisposeBedStreamers();
                    CloseConnections();
                }
            }
        }

        /// <summary>
        /// Re-starts communications.
        /// </summary>
        public override void Restart()
        {
            lock (_lock)
            {
                // Restart does not start a manager that was never started or has already been
                // stopped.
                if (_isStarted)
                {
                    Stop();
                    Start();
                }
            }
        }

        #region Constructor
        /// <summary>
        /// Resolves the device info helper from the dependency container and gives the base class a
        /// new event loop scheduler.
        /// </summary>
        public MobilityServerDemoCommunicationMgr(string username, string password)
            :this(username, password, iX.DependencyInjection.ComponentResolver.ResolveInterface<IDeviceInfoHelper>(), new EventLoopScheduler())
        {           
        }

        public MobilityServerDemoCommunicationMgr(string username, string password, IDeviceInfoHelper deviceInfo, IScheduler taskScheduler)
            : base(deviceInfo, taskScheduler)
        {           
            // Only the credentials are stored here, through the base class. No pairing happens
            // until Start.
            SetUserInfo(username, password, false);            
        }
        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Starts the communications.
        /// </summary>
        public override void Start()
        {
            lock (_lock)
            {
                // Repeated Start calls while running do nothing. The beds are loaded before
                // Connect, so the tables are ready for the first responses.
                if (!_isStarted)
                {
                    _isStarted = true;
                    LoadPatientBedList();
                    Connect();
                }
            }
        }

        /// <summary>
        /// Overriden to stop communication sockets and other resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Stop runs only on explicit disposal. The disposed flag is then set under the lock so
            // later sends return false, and a second Dispose goes straight to the base class.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Stop();
                }
                lock (_lock)
                {
                    _isDisposed = true;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
