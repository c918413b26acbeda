using System;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Response class to save the wavestrip
    /// </summary>
    public class MobileSaveWavestripResponse : IMobileDeviceResponse
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.0;

        #region IMobileDeviceResponse Members

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        /// <summary>
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Result of the request
        /// </summary>
        public MobileResult Result { get; set; } = new MobileResult();

        /// <summary>
        /// we have to use it, because we may have to send objects with background images included (without a need to save them
        /// on a custom path or similar.
        /// </summary>
        public bool IsJsonSerialized { get; set; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSaveWavestripResponse() { }

        /// <summary>
        /// Serializes the response as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        public Boolean ToXml(XmlWriter writer) => false;

        /// <summary>
        /// Response type (always)
        /// </summary>
        public MobileDeviceResponses Type
        {
            // Fixed kind for this class; changing the enum order shifts the number a peer
            // receives.
            get { return MobileDeviceResponses.SaveWavestripResponse; }
        }

        #endregion
    }
}
