#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   Contains information about the compound attribute object
  ///   An aperiodic numeric attribute can have a supplementary timestamp
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobileNumericCompound
  {
    /// <summary>
    /// Aperiodic-only fields default to MinValue and zero, so a periodic numeric serializes these
    /// defaults unchanged.
    /// </summary>
    private DateTimeOffset _time = DateTimeOffset.MinValue;
    private bool _isAperiodic = false;
    private string _displayValue = string.Empty;
    private ulong _sequence = 0;
    private Guid _attributeId = Guid.Empty;
    private ushort _score = 0;
    private int _scoreColor = 0;

    /// <summary>
    /// Starts as an empty list so IsEqual can read Count without a null check, unless a caller or
    /// deserializer assigns null.
    /// </summary>
    private MobileNumericValueList _numericValues = new MobileNumericValueList();

    /// <summary>
    ///   True when this numeric is reported aperiodically.
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public bool IsAperiodic
    {
      get { return _isAperiodic; }
      set { _isAperiodic = value; }
    }

    /// <summary>
    ///   The compound primary value's deviceTime when the attribute isAperiodic. upto millisecs precision.
    /// </summary>
    [DataMember]
    [ProtoMember(4)]
    public DateTimeOffset Time
    {
      get { return _time; }
      set { _time = value; }
    }

    /// <summary>
    ///   Compound numeric uses  this score instead of compound value score.
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public ushort Score
    {
      get { return _score; }
      set { _score = value; }
    }

    /// <summary>
    ///   The compound primary value's score color
    /// </summary>
    [DataMember]
    [ProtoMember(6)]
    public int ScoreColor
    {
      get { return _scoreColor; }
      set { _scoreColor = value; }
    }
    /// <summary>
    ///   A list of the numeric values bundled in a record
    /// </summary>
    [DataMember]
    [ProtoMember(7)]
    public MobileNumericValueList NumericValues
    {
      get { return _numericValues; }
      set { _numericValues = value; }
    }

    /// <summary>
    /// Gets or sets the sequence field.
    /// This field will be populated when the numeric is aperiodic.
    /// </summary>
    [DataMember]
    [ProtoMember(8)]
    public ulong Sequence
    {
      get { return _sequence; }
      set { _sequence = value; }
    }

    /// <summary>
    /// Gets or sets the attribute id field.
    /// This field will be populated when the numeric is non-aperiodic.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public Guid AttributeId
    {
      get { return _attributeId; }
      set { _attributeId = value; }
    }

    /// <summary>
    /// Gets or sets the display value field.
    /// This field will be populated when data recieving is stopped.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public string DisplayValue
    {
      get { return _displayValue; }
      set { _displayValue = value; }
    }

    /// <summary>
    /// IsEqual returns true if the value and label have equal values.
    /// </summary>
    /// <param name="numericCompound">The physio to check equality with.</param>
    /// <returns>True if equal</returns>
    public bool IsEqual(MobileNumericCompound numericCompound)
    {
      // Time and Sequence are compared only when the argument is aperiodic; for two periodic
      // compounds their values are ignored, so records differing only there count as equal.
      bool equal = numericCompound.IsAperiodic.Equals(IsAperiodic);
      equal = equal && (!numericCompound.IsAperiodic || (numericCompound.Time.Equals(Time) && numericCompound.Sequence.Equals(Sequence)));
      // Equals is called on the argument's strings, so a null DisplayValue on the argument throws
      // instead of returning false.
      equal = equal && numericCompound.DisplayValue.Equals(DisplayValue);
      equal = equal && numericCompound.AttributeId.Equals(AttributeId);
      equal = equal && numericCompound.Score.Equals(Score);
      equal = equal && numericCompound.ScoreColor.Equals(ScoreColor);
      // The count check must pass before the loop, which indexes both lists with the same i and
      // would go out of range on a shorter argument list.
      equal = equal && numericCompound.NumericValues.Count.Equals(NumericValues.Count);

      if (equal)
      {
        for (int i = 0; i < this.NumericValues.Count; ++i)
        {
          // Values are compared pairwise by position, so the same values in a different order make
          // the compounds unequal.
          if (!numericCompound.NumericValues[i].IsEqual(this.NumericValues[i]))
          {
            equal = false;
            break;
          }
        }
      }

      return equal;
    }
  }
}
