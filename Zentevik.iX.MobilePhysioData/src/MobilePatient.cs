#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   A patient does not always have a current demographic. When such a patient is
  ///   assigned to a bed, patientInfo returns the "noData"
  ///   value of Text="No Data Available and Reason="NO_PATIENT_ASSIGNED".
  ///   A patient that is not in the ADT has a valid, non-null
  ///   demographic with a primary ID of "UNKNOWN".
  ///   Bed information indicates the bed ID of the patient.
  ///   Container can either contain one or more beds.
  ///   All values in brackets shall be ignored.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobilePatient
  {
    #region Property

    /// <summary>
    /// Gets or sets the bed
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public MobileBed Bed { get; set; } = new MobileBed();

    /// <summary>
    /// Gets or sets the info.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public MobilePatientInfo Info { get; set; } = new MobilePatientInfo();

    /// <summary>
    /// Gets or sets the equipment.
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public MobileEquipmentInfo Equipment { get; set; } = new MobileEquipmentInfo();

    /// <summary>
    /// Gets or sets the device information.
    /// </summary>
    [DataMember]
    [ProtoMember(4)]
    public MobileEquipmentInfoList Devices { get; set; } = new MobileEquipmentInfoList();


    /// <summary>
    ///   Gets or sets the no data reason
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public string NoDataReason { get; set; } = string.Empty;


    /// <summary>
    /// Gets or sets the caregiver
    /// </summary>
    [DataMember]
    [ProtoMember(6)]
    public MobileCaregiver Caregiver { get; set; } = new MobileCaregiver();


    /// <summary>
    /// TimeOfUnitAdmit is left out of IsEqual, so two patients that differ only in admit time still
    /// compare equal.
    /// </summary>
    [DataMember]
    [ProtoMember(7)]
    public DateTime TimeOfUnitAdmit { get; set; } = DateTime.MinValue;

    #endregion

    #region Method

    /// <summary>
    /// Determines whether the specified mobile patient is equal.
    /// </summary>
    /// <param name="mobilePatient">The mobile patient object.</param>
    /// <returns>
    ///   <c>True</c> if this instance is equal to the compare offset information; otherwise, <c>False</c>.
    /// </returns>
    public bool IsEqual(MobilePatient mobilePatient)
    {
      bool retVal = false;

      // Every nested object is compared through the argument's members, so a null Bed, Info,
      // Equipment, Devices or Caregiver on the argument throws.
      if (mobilePatient.Bed.IsEqual(Bed) &&
         mobilePatient.Info.IsEqual(Info) &&
         mobilePatient.Equipment.IsEqual(Equipment) &&
         mobilePatient.Devices.Count.Equals(Devices.Count) &&
         mobilePatient.NoDataReason == NoDataReason &&
         mobilePatient.Caregiver.IsEqual(Caregiver))
      {
        retVal = true;
        // Devices are compared by position after the count check, so the same devices listed in a
        // different order make the patients unequal.
        for (int i = 0; i < Devices.Count; i++)
        {
          if (!mobilePatient.Devices[i].IsEqual(Devices[i]))
          {
            retVal = false;
            break;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// returns a string that represents the bed id of patient object
    /// </summary>
    /// <returns>bed id of patient</returns>
    public override string ToString()
    {
      // Returns null if Bed was set to null, and throws because Bed.Label is read through it.
      return Bed.Label;
    }

    #endregion

  }
}
