#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  /// Patient search filter information.
  /// </summary>
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobilePatientSearch
  {
    /// <summary>
    /// All filters default to empty strings instead of null, so every field is sent even when a
    /// search leaves it blank.
    /// </summary>
    private string _lastName = string.Empty;
    private string _firstName = string.Empty;
    private string _lifetimeId = string.Empty;    
    private string _encounterId = string.Empty;
    private string _alternateId = string.Empty;

    /// <summary>
    /// Gets or sets the last name.
    /// </summary>
    /// <value>
    /// The last name of patient.
    /// </value>
    [DataMember]
    [ProtoMember(1)]
    public string LastName
    {
      get { return _lastName; }
      set { _lastName = value; }
    }

    /// <summary>
    /// Gets or sets the first name.
    /// </summary>
    /// <value>
    /// The first name of patient.
    /// </value>
    [DataMember]
    [ProtoMember(2)]
    public string FirstName
    {
      get { return _firstName; }
      set { _firstName = value; }
    }

    /// <summary>
    /// Gets or sets the LifetimeId.
    /// </summary>
    /// <value>
    /// The LifetimeId or patient number of patient.
    /// </value>
    [DataMember]
    [ProtoMember(3)]
    public string LifetimeId
    {
      get { return _lifetimeId; }
      set { _lifetimeId = value; }
    }
    /// <summary>
    /// Gets or sets the EncounterId.
    /// </summary>
    /// <value>
    /// The EncounterId of the patient.
    /// </value>
    [DataMember]
    [ProtoMember(4)]
    public string EncounterId
    {
      get { return _encounterId; }
      set { _encounterId = value; }
    }

    /// <summary>
    /// Gets or sets the AlternateId id.
    /// </summary>
    /// <value>
    /// The AlternateId id of the patient
    /// </value>
    [DataMember]
    [ProtoMember(5)]
    public string AlternateId
    {
      get { return _alternateId; }
      set { _alternateId = value; }
    }
  }
}
