using System;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the single patient view.
    /// </summary>
    public class SinglePatientViewArguments
    {
        /// <summary>
        /// The object and string defaults avoid null. AlarmId stays Guid.Empty when no alarm is
        /// given.
        /// </summary>
        public BedSubscriptionInfo BedInfo { get; set; } = new BedSubscriptionInfo();
        public String PatientDisplayName { get; set; } = String.Empty;
        public String PatientId { get; set; } = String.Empty;
        public Guid AlarmId { get; set; } = Guid.Empty;
        /// <summary>
        /// When not set, this is the enum member with value 0.
        /// </summary>
        public SinglePatientViewTabs InitialSelectedTab { get; set; }
        /// <summary>
        /// Gets or sets the flag determining if application should exit when navigating back from this screen.
        /// </summary>
        /// <value>
        ///   <c>true</c> if exit app upon back navigation; otherwise, <c>false</c>.
        /// </value>
        public bool ExitAppOnBack { get; set; }
    }
}
