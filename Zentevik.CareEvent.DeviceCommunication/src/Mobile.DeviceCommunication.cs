using System;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Mobile device request interface
    /// </summary>
    public interface IMobileDeviceRequest
    {
        /// <summary>
        /// Request type
        /// </summary>
        MobileDeviceRequests Type { get; }

        /// <summary>
        /// Session Key
        /// </summary>
        string SessionKey { get; set; }

        /// <summary>
        /// Request ID
        /// </summary>
        string RequestId { get; set; }

        #region XML Serialization

        /// <summary>
        /// Attempts to serialize the request as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>True, if serializing was successful</returns>
        bool ToXml(XmlWriter writer);

        #endregion
    }

    /// <summary>
    /// Mobile device response interface
    /// </summary>
    public interface IMobileDeviceResponse
    {
        /// <summary>
        /// Response type
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        MobileDeviceResponses Type { get; }

        /// <summary>
        /// Request ID that this response relates to
        /// </summary>
        string RequestId { get; set; }

        #region Serialization

        /// <summary>
        /// Attempts to serialize the response as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>True, if serializing was successful</returns>
        bool ToXml(XmlWriter writer);

        #endregion
    }
}
