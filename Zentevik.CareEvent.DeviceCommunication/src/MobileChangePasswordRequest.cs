using System;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Request to change the user's password. It is sent as JSON only.
    /// </summary>
    public class MobileChangePasswordRequest : IMobileDeviceRequest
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

        public string SessionKey { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string OldPassword { get; set; } = string.Empty;

        public string NewPassword { get; set; } = string.Empty;

        public MobileChangePasswordRequest() { }

        /// <summary>
        /// This request has no XML form.
        /// </summary>
        public Boolean ToXml(XmlWriter writer) => false;

        /// <summary>
        /// Request type (always)
        /// </summary>
        public MobileDeviceRequests Type
        {
            get { return MobileDeviceRequests.ChangePasswordRequest; }
        }
    }
}
