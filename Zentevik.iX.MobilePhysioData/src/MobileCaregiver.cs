namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Drawing;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile caregiver.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoBuf.ProtoContract]
    public class MobileCaregiver : MobileUser
    {
        // Fields
        Color _color = Color.Empty;

        #region Properties

        /// <summary>
        /// Gets or sets the assigned color.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public Color AssignedColor
        {
            get => _color;
            set => _color = value;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified mobile caregiver is equal to current mobile caregiver.
        /// </summary>
        /// <param name="mobileCaregiver">An object to compare with this object.</param>
        /// <returns>Returns true if the specified mobile caregiver is equal to the current mobile caregiver, otherwise false.</returns>
        public bool IsEqual(MobileCaregiver mobileCaregiver)
        {
            // Colors are compared by their ARGB value only, so a named color and an unnamed one
            // with the same ARGB count as equal.
            return mobileCaregiver.AssignedColor.ToArgb().Equals(_color.ToArgb()) && base.IsEqual(mobileCaregiver);
        }

        #endregion
    }
}
