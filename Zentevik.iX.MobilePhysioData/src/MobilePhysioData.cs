#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   Most observation objects are not the actual measurement of the affected physiological parameter,
  ///   but rather a processed form of some metric object.
  ///   PhysioData For Particular Patient bedId
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobilePhysioData
  {
    /// <summary>
    /// Declared apart from the other backing fields further down; the order of field declarations
    /// does not affect serialization because member numbers come from the attributes.
    /// </summary>
    ulong _sequence = 0;

    #region Property
    /// <summary>
    /// Gets or sets the Bed Id.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public string BedId
    {
      get { return _bedId; }
      set { _bedId = value; }
    }

    /// <summary>
    /// Gets or sets the compound record time stamp.Date is UTC.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public DateTimeOffset Time
    {
      get { return _time; }
      set { _time = value; }
    }

    /// <summary>
    /// Gets or sets the sequence time stamp.Date is UTC.
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public ulong Sequence
    {
      get { return _sequence; }
      set { _sequence = value; }
    }

    /// <summary>
    /// Gets or sets the patient id.
    /// </summary>
    [DataMember]
    [ProtoMember(4)]
    public string PatientId
    {
      get { return _patientId; }
      set { _patientId = value; }
    }

    /// <summary>
    /// Gets or sets the Alert list.
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public MobileAlertList Alerts
    {
      get { return _alerts; }
      set { _alerts = value; }
    }

    /// <summary>
    /// Gets or sets the numeric list.
    /// </summary>
    [DataMember]
    [ProtoMember(6)]
    public MobileNumericList Numerics
    {
      get { return _numerics; }
      set { _numerics = value; }
    }

    /// <summary>
    /// Gets or sets the enum list.
    /// </summary>
    [DataMember]
    [ProtoMember(7)]
    public MobileEnumerationList Enumerations
    {
      get { return _enumerations; }
      set { _enumerations = value; }
    }

    /// <summary>
    /// Gets or sets the wave list.
    /// </summary>
    [DataMember]
    [ProtoMember(8)]
    public MobileWaveList Waves
    {
      get { return _waves; }
      set { _waves = value; }
    }

    /// <summary>
    /// Gets or sets the compound list.
    /// </summary>
    [DataMember]
    [ProtoMember(9)]
    public MobileCompositeList Composites
    {
      get { return _composites; }
      set { _composites = value; }
    }

    /// <summary>
    /// Gets or sets the source device list.
    /// </summary>
    [DataMember]
    [ProtoMember(10)]
    public MobileSourceDeviceList Sources
    {
      get { return _sources; }
      set { _sources = value; }
    }




    private string _bedId = string.Empty;
    private DateTimeOffset _time = DateTimeOffset.MinValue;
    private string _patientId = string.Empty;
    private MobileAlertList _alerts = new MobileAlertList();
    private MobileNumericList _numerics = new MobileNumericList();
    private MobileEnumerationList _enumerations = new MobileEnumerationList();
    private MobileWaveList _waves = new MobileWaveList();
    private MobileCompositeList _composites = new MobileCompositeList();
    private MobileSourceDeviceList _sources = new MobileSourceDeviceList();

    #endregion

    #region Method

    /// <summary>
    /// Determines whether this instance has data.
    /// </summary>
    /// <returns><c>True</c> if this instance has data; otherwise, <c>False</c>.</returns>
    public bool HasData()
    {
      // Composites and Sources are not counted, so a record carrying only those reports no data.
      return Alerts.Count > 0 || Numerics.Count > 0 || Enumerations.Count > 0 || Waves.Count > 0;
    }
    /// <summary>
    /// Gets the empty collection copy.
    /// </summary>
    /// <returns>Returns instance of empty collection object.</returns>
    public MobilePhysioData GetEmptyCollectionCopy()
    {
      // MemberwiseClone is shallow: BedId, Time, Sequence and PatientId are shared with the
      // source, and the collection references are replaced just below.
      var physioData = (MobilePhysioData)MemberwiseClone();
      // Each collection is replaced with a new list, so adding to the copy never changes the
      // source's lists.
      physioData.Alerts = new MobileAlertList();
      physioData.Numerics = new MobileNumericList();
      physioData.Enumerations = new MobileEnumerationList();
      physioData.Waves = new MobileWaveList();
      physioData.Composites = new MobileCompositeList();
      physioData.Sources = new MobileSourceDeviceList();

      return physioData;
    }
    #endregion
  }
}
