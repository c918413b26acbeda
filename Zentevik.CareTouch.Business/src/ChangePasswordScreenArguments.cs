using System;

using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the change password view.
    /// </summary>
    public class ChangePasswordScreenArguments
    {
        /// <summary>
        /// Empty-string defaults keep these three values non-null when a caller leaves them unset.
        /// </summary>
        public String Username { get; set; } = String.Empty;

        public String UserDisplayName { get; set; } = String.Empty;

        public String PasswordRequirement { get; set; } = String.Empty;

        /// <summary>
        /// Server to use for change password
        /// The default value  Production server.
        /// </summary>
        public ConnectionInfoType ChangePasswordServer { get; set; } = ConnectionInfoType.ProductionConnection;
    }
}
