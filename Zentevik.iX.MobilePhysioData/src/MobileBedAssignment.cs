namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Class representing a bed assignment.
    /// </summary>
    [Serializable]
    public class MobileBedAssignment
    {
        /// <summary>
        /// Id and BedId are fixed at construction; only UserId can change afterwards.
        /// </summary>
        readonly Guid _id = Guid.Empty;
        Guid _userId = Guid.Empty;
        readonly Guid _bedId = Guid.Empty;

        /// <summary>
        /// Constructor based on user id and bed id.
        /// </summary>
        public MobileBedAssignment(Guid userId, Guid bedId)
            : this(Guid.NewGuid())
        {
            _userId = userId;
            _bedId = bedId;
        }

        /// <summary>
        /// Constructor based on id.
        /// </summary>
        public MobileBedAssignment(Guid id)
        {
            // Built this way, UserId and BedId stay Guid.Empty, and BedId can never be set later.
            _id = id;
        }

        /// <summary>
        /// Gets the uniquely identifying identifier.
        /// </summary>
        [Browsable(false)]
        public Guid Id => _id;

        /// <summary>
        /// Gets or sets a unique identifying identifier of the user.
        /// </summary>
        public Guid UserId
        {
            get => _userId;
            set => _userId = value;
        }

        /// <summary>
        /// Gets a unique identifying identifier for the bed.
        /// </summary>
        public Guid BedId => _bedId;
    }
}
