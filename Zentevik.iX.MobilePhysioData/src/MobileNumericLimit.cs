#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   Defines the upper and lower limits of an attribute
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobileNumericLimit
  {
    /// <summary>
    /// NaN marks a limit that was never set; any comparison against NaN is false, so an unset limit
    /// never passes a numeric range check.
    /// </summary>
    private float _lowerLimit = float.NaN;
    private float _upperLimit = float.NaN;
    private uint _physioId = 0;

    /// <summary>
    /// Gets or sets the physio id
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public uint PhysioId
    {
      get { return _physioId; }
      set { _physioId = value; }
    }

    /// <summary>
    /// Gets or sets the lower limit value
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public float LowerLimit
    {
      get { return _lowerLimit; }
      set { _lowerLimit = value; }
    }

    /// <summary>
    /// Gets or sets the upper limit value
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public float UpperLimit
    {
      get { return _upperLimit; }
      set { _upperLimit = value; }
    }
  }
}
