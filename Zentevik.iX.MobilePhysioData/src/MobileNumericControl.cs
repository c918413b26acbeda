#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   NVList that contains information about the <attribute> metric object with derivation "Contr"
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobileNumericControl
  {
    /// <summary>
    ///   Contains a user-friendly name representing the control. This is mandatory
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    ///   Associates this control to a run time object.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public string ControlId { get; set; } = string.Empty;

    /// <summary>
    ///   The dimensional type associated with this control; e.g. relative normal, relative danger, relative eloquence ....
    ///   This attribute is also used when the user could modify the non-limits property offering different hands off
    ///   protection .
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public MobileNumericControlLimitTypes LimitType { get; set; } = MobileNumericControlLimitTypes.Unknown;

    /// <summary>
    ///   User interface controls attributes
    /// </summary>
    [DataMember]
    [ProtoMember(4)]
    public MobileNumericControlControlTypes ControlType { get; set; } = MobileNumericControlControlTypes.Unknown;

    /// <summary>
    ///   Describes runtime behavior of this control object – whether the backend should use it in runtime.
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public MobileNumericControlOpStates OpState { get; set; } = MobileNumericControlOpStates.Unknown;
  }
}
