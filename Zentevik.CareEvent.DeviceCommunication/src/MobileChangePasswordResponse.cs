using System;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Response to a MobileChangePasswordRequest. It is sent as JSON only.
    /// </summary>
    public class MobileChangePasswordResponse : IMobileDeviceResponse
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.0;

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        public String RequestId { get; set; } = string.Empty;

        public MobilePasswordChangeResultCode ResultCode { get; set; } = MobilePasswordChangeResultCode.Unknown;

        /// <summary>
        /// The server's explanation, shown when the code is not one the client knows.
        /// </summary>
        public string ResultText { get; set; } = string.Empty;

        public MobileChangePasswordResponse() { }

        /// <summary>
        /// This response has no XML form.
        /// </summary>
        public Boolean ToXml(XmlWriter writer) => false;

        /// <summary>
        /// Response type (always)
        /// </summary>
        public MobileDeviceResponses Type
        {
            get { return MobileDeviceResponses.ChangePasswordResponse; }
        }
    }
}
