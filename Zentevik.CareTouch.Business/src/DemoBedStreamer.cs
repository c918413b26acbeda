/*
 * Streams canned physio-data XML payloads for one of six known beds, raising ProcessMessage with
 * each payload from a background loop. Start launches that loop through MethodHelper.AsyncInvoke
 * only when _isRunning is false. Stop and Dispose set flags under _lock, and the loop checks them
 * before each fire. Each payload is an embedded resource whose alerts are merged into a running
 * alert list. Alarm ids passed to SetAcknowledgedAlarms cause the matching current alerts to be
 * marked silenced and added to the next physio response, which is then re-serialized once before
 * the ids are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.IO;
using System.Reflection;

using Zentevik.Platform;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// This class is used to stream the data from demo files based on the Bed Id
    /// </summary>
    public class DemoBedStreamer : IDisposable
    {
        /// <summary>
        /// Pause in milliseconds after each fired payload whose file index is above
        /// NoDelayFileCount.
        /// </summary>
        private const int VitalsDuration = 1000;
        /// <summary>
        /// Files 1 to 3 are fired back to back at the start of every pass through a bed's files,
        /// including after wrap-around.
        /// </summary>
        private const int NoDelayFileCount = 3;

        private const string VitalsFilesFolder = "VitalsResponse";
        private const string DemoFilesFolder = "DemoXMLFiles";
        private const string DemoFileExtension = ".xml";

        /// <summary>
        /// The bed identifier
        /// </summary>
        private readonly string _bedId;

        /// <summary>
        /// Both flags are written under _lock, and the loop rechecks them under that lock before
        /// firing, so a completed Stop or Dispose suppresses any later fire.
        /// </summary>
        private bool _isStopped;
        private bool _isRunning;
        readonly object _lock = new object();

		/// <summary>
		/// Data Format
		/// </summary>
		public MobileDataFormats DataFormat { get; }

        /// <summary>
        /// Replaced wholesale by SetAcknowledgedAlarms and guarded by _ackAlarmsLock; it is emptied
        /// once it has been applied to a physio response.
        /// </summary>
        private List<Guid> _acknowledgedAlarms = new List<Guid>();
        readonly object _ackAlarmsLock = new object();
        /// <summary>
        /// Alerts still active across payloads, matched by Id; callers lock on this list itself.
        /// </summary>
        private readonly MobileAlertList _currentAlerts = new MobileAlertList();
        private bool _isDisposed;

        private const string bedId1 = "d4489686-9874-4393-a968-8e26d31a4454";
        private const int bed1Files = 100;

        private const string bedId2 = "ed56864a-b7ea-4e24-8d8b-173991eb4771";
        private const int bed2Files = 101;

        private const string bedId3 = "27ecf817-2514-4b15-b92b-a5b31aeafadc";
        private const int bed3Files = 101;

        private const string bedId4 = "dacc7d75-0bbb-4926-88e6-20e9fb712999";
        private const int bed4Files = 126;

        private const string bedId5 = "168af1f2-970e-4c1c-aa23-7ab8adf06239";
        private const int bed5Files = 125;

        private const string bedId6 = "3eb3e5b5-b510-4af9-8b52-bb1da575203d";
        private const int bed6Files = 114;

        /// <summary>
        /// Number of numbered resources per bed; a count n makes the loop read indices 1 through n
        /// and then wrap to 1.
        /// </summary>
        private readonly Dictionary<string, int> bedIdToNumberOfFiles = new Dictionary<string, int>
        {
            { bedId1, bed1Files },
            { bedId2, bed2Files },
            { bedId3, bed3Files },
            { bedId4, bed4Files },
            { bedId5, bed5Files },
            { bedId6, bed6Files },
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="DemoBedStreamer"/> class.
        /// </summary>
        /// <param name="bedID">The bed identifier.</param>
        /// <param name="dataFormat">The data format.</param>
        public DemoBedStreamer(string bedID, MobileDataFormats dataFormat)
        {
            // An unrecognised bed id falls back to the first key of the map, so _bedId is always a
            // valid key for the loop.
            if (bedIdToNumberOfFiles.ContainsKey(bedID))
            {
                _bedId = bedID;
            }
            else
            {
                _bedId = bedIdToNumberOfFiles.Keys.First();
            }

            DataFormat = dataFormat;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _isStopped = true;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // If a loop is still marked running, only the flag is cleared; that loop either keeps
            // going or, having already left its while, sees the cleared flag at its exit check and
            // reschedules itself.
            lock (_lock)
            {
                _isStopped = false;
                if (!_isRunning)
                {
                    _isRunning = true;
                    MethodHelper.AsyncInvoke(SimulatePhysioDataResponse);
                }
            }
        }

        /// <summary>
        /// Sets the acknowledged alarms.
        /// </summary>
        /// <param name="alarmIds">The alarm ids.</param>
        public void SetAcknowledgedAlarms(List<Guid> alarmIds)
        {
            lock (_ackAlarmsLock)
            {
                // The caller's list object is stored rather than copied, so the Clear in
                // ProcessResponseData empties that same list.
                _acknowledgedAlarms = alarmIds;
            }
        }

        /// <summary>
        /// Updates the alerts.
        /// </summary>
        /// <param name="alerts">The alerts.</param>
        private void UpdatesAlerts(MobileAlertList alerts)
        {
            // Ended alerts are removed, while others replace the entry with the same Id or are
            // appended.
            lock (_currentAlerts)
            {
                foreach (MobileAlert alert in alerts)
                {
                    if (alert.IsEnded)
                    {
                        _currentAlerts.RemoveAll(x => x.Id == alert.Id);
                    }
                    else
                    {
                        int idx = _currentAlerts.FindIndex(x => x.Id == alert.Id);
                        if (idx >= 0)
                        {
                            _currentAlerts[idx] = alert;
                        }
                        else
                        {
                            _currentAlerts.Add(alert);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        /// <returns></returns>
        private byte[] ProcessResponseData(byte[] responseData)
        {
            MobilePhysioDataResponse response = null;
            using (var responseMemoryStream = new MemoryStream(responseData))
            using (XmlReader reader = XmlReader.Create(responseMemoryStream, XmlHelper.InteroperabilityReaderSettings))
            {
                // Only physio responses are parsed; for any other type, response stays null and
                // the original bytes are returned unchanged.
                MobileDeviceResponses type = MobilityServerDataFormatter.ExtractResponseType(reader);
                if (type == MobileDeviceResponses.PhysioDataResponse)
                {
                    response = MobilePhysioDataResponse.FromXml(reader);
                    UpdatesAlerts(response.PhysioData.Alerts);
                }
            }

            byte[] result;

            // Locks are taken in the order _ackAlarmsLock then _currentAlerts.
            lock (_ackAlarmsLock)
            {
                // Example: with acknowledged ids {A, B} and only A current, A is marked silenced
                // and appended, and B is dropped by the Clear below.
                if (response != null && _acknowledgedAlarms.Count > 0)
                {
                    foreach (Guid id in _acknowledgedAlarms)
                    {
                        lock (_currentAlerts)
                        {
                            MobileAlert ackAlarm = _currentAlerts.Find(x => x.Id == id);

                            if (ackAlarm != null)
                            {
                                ackAlarm.IsSilenced = true;
                                response.PhysioData.Alerts.Add(ackAlarm);
                            }
                        }
                    }
                    using (var ms = new MemoryStream())
                    {
                        // The writer is disposed before ToArray so its buffered output reaches ms.
                        using (XmlWriter xmlWriter = XmlWriter.Create(ms, XmlHelper.InteroperabilityWriterSettings))
                        {
                            response.ToXml(xmlWriter);
                        }

                        result = ms.ToArray();
                    }

                    // An acknowledgement therefore affects only one outgoing physio response.
                    _acknowledgedAlarms.Clear();
                }
                else
                {
                    result = responseData;
                }
            }

            return result;
        }

        /// <summary>
        /// Simulates the physio data response.
        /// </summary>
        private void SimulatePhysioDataResponse()
        {
            int demoFileIndex = 1;
            int noOfFiles = bedIdToNumberOfFiles[_bedId];
            // These flags are read here without the lock; the locked check before firing decides
            // whether a payload is actually sent.
            while (!_isStopped && !_isDisposed)
            {
                // Files start with _1.xml and end with _n.xml
                if (demoFileIndex > noOfFiles)
                {
                    demoFileIndex = 1;
                }

                // Example: "27ecf817-2514-4b15-b92b-a5b31aeafadc" at index 5 gives the resource
                // "DemoXMLFiles.VitalsResponse._27ecf817_2514_4b15_b92b_a5b31aeafadc.5.xml".
                string modifiedBedId = GetModifiedBedId(_bedId);
                // Resource name
                string demoDataFileName = string.Format("{0}.{1}.{2}.{3}{4}", DemoFilesFolder, VitalsFilesFolder,
                    modifiedBedId, demoFileIndex, DemoFileExtension);

                // Resources are read from the assembly containing
                // MobilityServerDemoCommunicationMgr.
                Assembly assembly = Assembly.GetAssembly(typeof(MobilityServerDemoCommunicationMgr));
                byte[] responseData = EmbeddedResourceHelper.GetFormattedData(assembly, demoDataFileName, false);

                var processedResponse = ProcessResponseData(responseData);
                
                lock (_lock)
                {
                    if (!_isStopped && !_isDisposed)
                    {
                        // The event is raised while _lock is held, so Start, Stop and Dispose wait
                        // until the handlers return.
                        DelegateHelper.Fire(ProcessMessage, this, new GenericEventArgs<byte[]>(processedResponse));
                    }
                    else
                    {
                        break;
                    }
                }

                // Example: indices 1, 2 and 3 fire immediately, and index 4 onward waits
                // VitalsDuration after firing.
                if (demoFileIndex > NoDelayFileCount)
                {
                    Thread.Sleep(VitalsDuration);
                }

                demoFileIndex++;
            }

            lock (_lock)
            {
                // A Start that came after the loop saw the stop relies on this loop, so run again.
                if (!_isStopped && !_isDisposed)
                {
                    MethodHelper.AsyncInvoke(SimulatePhysioDataResponse);
                }
                else
                {
                    // Clearing this lets the next Start launch a fresh loop.
                    _isRunning = false;
                }
            }
        }

        private string GetModifiedBedId(string bedId)
        {
            StringBuilder resultBedId = new StringBuilder();
            // For longer ids, a leading digit gets an underscore prefix and every hyphen after the
            // first character becomes an underscore. A one-character id is returned as-is, and an
            // empty id yields an empty string.
            if (bedId.Length > 1)
            {
                if (Char.IsNumber(bedId[0]))
                {
                    resultBedId.Append("_");
                }

                resultBedId.Append(bedId[0].ToString());

                for (int i = 1; i < bedId.Length; i++)
                {
                    if (bedId[i] == '-')
                    {
                        resultBedId.Append('_');
                    }
                    else
                    {
                        resultBedId.Append(bedId[i]);
                    }
                }

                return resultBedId.ToString();
            }

            if (bedId.Length == 1)
            {
                return bedId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set; the loop exits at its next check and is not awaited here.
            if (!_isDisposed)
            {
                lock (_lock)
                {
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Occurs when [process message].
        /// </summary>
        public event EventHandler<GenericEventArgs<byte[]>> ProcessMessage;
    }
}
