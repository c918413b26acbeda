using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Request class to save a wavestrip for a patient.
    /// </summary>
    public class MobileSaveWavestripRequest : IMobileDeviceRequest
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.0;

        #region IMobileDeviceRequest Members

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        /// <summary>
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Session Key
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        #endregion

        /// <summary>
        /// Left empty by default; it is sent only as a JSON property, because this class has no XML
        /// form of its own.
        /// </summary>
        public string PatientId { get; set; } = string.Empty;

        public string AlarmId { get; set; } = string.Empty;

        public string StayId { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// we have to use it, because we may have to send objects with background images included (without a need to save them
        /// on a custom path or similar.
        /// </summary>
        public bool IsJsonSerialized { get; set; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSaveWavestripRequest() { }

        /// <summary>
        /// Serializes the request as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        public Boolean ToXml(XmlWriter writer) => false;

        #region IMobileDeviceRequest Members

        /// <summary>
        /// Request type (always)
        /// </summary>
        public MobileDeviceRequests Type
        {
            // Fixed kind for this class; the number it maps to follows from its position in
            // MobileDeviceRequests.
            get { return MobileDeviceRequests.SaveWavestripRequest; }
        }

        /// <summary>
        /// Sequence number
        /// </summary>
        public UInt64 Sequence { get; set; }

        #endregion
    }
}
