using System.Collections.Generic;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// Request for setting numeric controls (alarms, measurement units etc) on the devices
	/// </summary>
	public class MobileNumericControlsRequest : IMobileDeviceRequest
	{
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string RequestId { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;
		public string BedId { get; set; } = string.Empty;
		public string NumericId { get; set; } = string.Empty;
		/// <summary>
		/// This stays Unknown until a caller assigns a request type.
		/// </summary>
		public MobileNumericControlRequestTypes RequestType { get; set; } = MobileNumericControlRequestTypes.Unknown;
		public List<MobileNumericAction> Actions { get; set; } = new List<MobileNumericAction>();

		public MobileNumericControlsRequest() { }

		/// <summary>
		/// Nothing is written. Callers get false and no XML.
		/// </summary>
		public bool ToXml(XmlWriter writer)
		{
			//not used but required by the interface
			return false;
		}

		///<inheritdoc cref="IMobileDeviceRequest.Type"></inheritdoc>
		public MobileDeviceRequests Type => MobileDeviceRequests.NumericControlsRequest;
	}
}
