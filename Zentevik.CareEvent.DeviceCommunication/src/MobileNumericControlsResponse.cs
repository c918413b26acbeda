/*
 * Holds the result and the list of numeric controls returned for a numeric controls request. ToXml
 * writes nothing and reports false, and there is no FromXml, so the type has no XML form in this
 * code.
 */
using System.Collections.Generic;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
	/// <summary>
	/// Numeric controls response
	/// </summary>
	public class MobileNumericControlsResponse : IMobileDeviceResponse
	{
		public double V { get; set; } = Version;
		public const double Version = 1.0;
		public string RequestId { get; set; } = string.Empty;
		public MobileResult Result { get; set; } = new MobileResult();
		/// <summary>
		/// Starts empty rather than null, so callers can add controls directly.
		/// </summary>
		public List<MobileNumericControl> Controls { get; set; } = new List<MobileNumericControl>();

		public MobileNumericControlsResponse() { }

		///<inheritdoc cref="IMobileDeviceResponse.ToXml"></inheritdoc>
		public bool ToXml(XmlWriter writer)
		{
			//not used but required by the interface
			return false;
		}

		///<inheritdoc cref="IMobileDeviceResponse.Type"></inheritdoc>
		public MobileDeviceResponses Type => MobileDeviceResponses.NumericControlsResponse;
	}
}
