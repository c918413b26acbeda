using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the live data view.
    /// </summary>
    public class LiveDataViewArguments
    {
        /// <summary>
        /// Defaults to a new subscription object, so the view does not get null unless a caller
        /// sets it.
        /// </summary>
        public BedSubscriptionInfo SubscriptionInfo { get; set; } = new BedSubscriptionInfo();

        /// <summary>
        /// Gets or sets the flag determining if application should exit when navigating back from this screen.
        /// </summary>
        /// <value>
        ///   <c>true</c> if exit app upon back navigation; otherwise, <c>false</c>.
        /// </value>
        public bool ExitAppOnBack { get; set; }
    }
}
