using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the numeric controls view.
    /// </summary>
    public class NumericControlsArguments
    {
        /// <summary>
        /// Neither property has a default; both are null until set.
        /// </summary>
        public MobileNumeric Numeric { get; set; }
        public BedSubscriptionInfo Subscription { get; set; }
    }
}
