#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   NodeVars contain information about the dynamic value of the numeric. The dynamic numeric information
  ///   such as current numeric value is retained as is from source. nodeVars shall not be reformatted for display
  ///   and the originally received string shall be marshaled for further use.
  ///   Additional properties for Alarming numerics
  ///   isAlarmingOff
  ///   isAlarmingAudioOff
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobileNumericValue
  {
    private string _label = string.Empty;
    /// <summary>
    /// Value starts as NaN and float.Equals treats NaN as equal to NaN, so two unset values still
    /// compare equal in IsEqual.
    /// </summary>
    private float _value = float.NaN;
    private string _displayValue = string.Empty;
    private bool _isAlarmingOff = false;
    private bool _isAlarmingAudioOff = false;
    private MobileValidityTypes _validity = MobileValidityTypes.Unknown;
    private bool _isOngoing = false;
    private uint _unitCode = 0;

    private string _nbpInfo = string.Empty;
    private string _nbpRepTime = string.Empty;

    private uint _physioId = 0;

    /// <summary>
    /// Gets or sets the physio id.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public uint PhysioId
    {
      get { return _physioId; }
      set { _physioId = value; }
    }

    /// <summary>
    /// Gets or sets the label of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public string Label
    {
      get { return _label; }
      set { _label = value; }
    }
    /// <summary>
    /// Gets or sets the value of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public float Value
    {
      get { return _value; }
      set { _value = value; }
    }

    /// <summary>
    /// Gets or sets the display value of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(4)]
    public string DisplayValue
    {
      get { return _displayValue; }
      set { _displayValue = value; }
    }

    /// <summary>
    /// Gets or sets the Is Alarming Off of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public bool IsAlarmingOff
    {
      get { return _isAlarmingOff; }
      set { _isAlarmingOff = value; }
    }

    /// <summary>
    /// Gets or sets the Is Alarming Audio Off of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(6)]
    public bool IsAlarmingAudioOff
    {
      get { return _isAlarmingAudioOff; }
      set { _isAlarmingAudioOff = value; }
    }

    /// <summary>
    /// Gets or sets the Validity of the physio numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(7)]
    public MobileValidityTypes Validity
    {
      get { return _validity; }
      set { _validity = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is numeric ongoing. the value will be true when isCounting or counting or countdown is true
    /// </summary>
    [DataMember]
    [ProtoMember(8)]
    public bool IsOngoing
    {
      get { return _isOngoing; }
      set { _isOngoing = value; }
    }

    /// <summary>
    /// Gets or sets the unit code of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(9)]
    public uint UnitCode
    {
      get { return _unitCode; }
      set { _unitCode = value; }
    }

    /// <summary>
    /// Gets or sets the NBP info of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(10)]
    public string NbpInfo
    {
      get { return _nbpInfo; }
      set { _nbpInfo = value; }
    }

    /// <summary>
    /// Gets or sets the NBP rep time of the numeric.
    /// </summary>
    [DataMember]
    [ProtoMember(11)]
    public string NbpRepTime
    {
      get { return _nbpRepTime; }
      set { _nbpRepTime = value; }
    }
    /// <summary>
    /// IsEqual returns true if the value and label have equal values.
    /// </summary>
    /// <param name="numericValue">The physio to check equality with.</param>
    /// <returns>True if equal</returns>
    public bool IsEqual(MobileNumericValue numericValue)
    {
      // Every field must match for true; a single mismatch leaves retval false.
      bool retval = false;
      // Equals is called on the argument's strings, so a null Label, DisplayValue, NbpInfo or
      // NbpRepTime on the argument throws a NullReferenceException.
      if (numericValue.PhysioId.Equals(PhysioId) &&
        numericValue.Label.Equals(Label))
      {
        // float.Equals is used rather than ==, because == would make NaN never equal NaN.
        if (numericValue.Value.Equals(Value))
        {
          if (numericValue.IsAlarmingOff.Equals(IsAlarmingOff))
          {
            if (numericValue.IsAlarmingAudioOff.Equals(IsAlarmingAudioOff))
            {
              if (numericValue.Validity.Equals(Validity) &&
                numericValue.DisplayValue.Equals(DisplayValue))
              {
                if (numericValue.UnitCode.Equals(UnitCode) &&
                  numericValue.NbpInfo.Equals(NbpInfo) &&
                  numericValue.NbpRepTime.Equals(NbpRepTime) &&
                  numericValue.IsOngoing.Equals(IsOngoing))
                  retval = true;
              }
            }
          }
        }
      }

      return retval;
    }
  }
}
