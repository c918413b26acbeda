#region

using System;
using System.Drawing;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  ///   The patient's identification data. The PatientIdentification component SHALL
  ///   include the PatientId and PatientName attributes, and typically
  ///   also includes the Height and Weight attributes
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
  [ProtoContract]
  public class MobilePatientInfo
  {
    private string _id = string.Empty;
    private string _displayName = string.Empty;
    private string _primaryId = string.Empty;
    private string _alias = string.Empty;
    private string _firstName = string.Empty;
    private string _lastName = string.Empty;
    private string _middleName = string.Empty;
    private string _alternateId = string.Empty;
    private string _encounterId = string.Empty;
    private string _lifetimeId = string.Empty;

    private DateTime _dateOfBirth = DateTime.MinValue;

    private float _height = float.NaN;
    private float _weight = float.NaN;

    /// <summary>
    /// Each enum property below reads and writes the Value of its paired label object, so setting
    /// Gender and setting GenderLabel change the same state; whichever is deserialized last wins.
    /// </summary>
    private MobileEnumStringPair<MobilePatientGenders> _genderLabel = new MobileEnumStringPair<MobilePatientGenders>(MobilePatientGenders.Unknown, string.Empty);
    private string _genderAbbrevation = string.Empty;
    private MobileConflictStates _conflictState = MobileConflictStates.Unknown;
    private MobileEnumStringPair<MobilePacedState> _pacedLabel = new MobileEnumStringPair<MobilePacedState>(MobilePacedState.Unknown, string.Empty);
    private MobilePatientCategories _category = MobilePatientCategories.Unknown;
    private MobileAdmitStates _admitState = MobileAdmitStates.Unknown;
    private MobileEnumStringPair<MobileResuscitationStatusValues> _resuscitationStatusLabel = new MobileEnumStringPair<MobileResuscitationStatusValues>(MobileResuscitationStatusValues.Unknown, string.Empty);
    private MobileEnumStringPair<MobileHeightUnits> _heightUnitLabel = new MobileEnumStringPair<MobileHeightUnits>(MobileHeightUnits.Unknown, string.Empty);
    private MobileEnumStringPair<MobileWeightUnits> _weightUnitLabel = new MobileEnumStringPair<MobileWeightUnits>(MobileWeightUnits.Unknown, string.Empty);
    private MobilePressureUnits _pressureUnit = MobilePressureUnits.Unknown;
    private string _transportLocation = string.Empty;
    private string _patientGroup = string.Empty;
    /// <summary>
    /// Color.Empty stands for no group color; Color equality also compares name and known-color
    /// state, so two colors with the same ARGB can still differ.
    /// </summary>
    private Color _patientGroupColor = Color.Empty;
    private bool _isHisConflictDelayed = false;
    private bool _isPacedConflict = false;

    /// <summary>
    /// This attribute is a unique identifier for the demographic that is combined with PatientLifetimeId and NamingSystem attributes to form a globally unique identifier. The patient identification number.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public string Id
    {
      get { return _id; }
      set { _id = value; }
    }

    /// <summary>
    /// This attribute displays name of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public string DisplayName
    {
      get { return _displayName; }
      set { _displayName = value; }
    }

    /// <summary>
    /// This attribute displays primary patient id.
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    public string PrimaryId
    {
      get { return _primaryId; }
      set { _primaryId = value; }
    }

    /// <summary>
    /// This attribute displays alias of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(4)]
    public string Alias
    {
      get { return _alias; }
      set { _alias = value; }
    }

    /// <summary>
    /// This attribute displays first name of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public string FirstName
    {
      get { return _firstName; }
      set { _firstName = value; }
    }

    /// <summary>
    /// This attribute displays last name of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(6)]
    public string LastName
    {
      get { return _lastName; }
      set { _lastName = value; }
    }

    /// <summary>
    /// This attribute displays middle name of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(7)]
    public string MiddleName
    {
      get { return _middleName; }
      set { _middleName = value; }
    }

    /// <summary>
    /// This attribute displays gender of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(8)]
    public MobilePatientGenders Gender
    {
      // A null label reads as Unknown instead of throwing; the setter builds a new pair with an
      // empty string when needed.
      get { return _genderLabel != null ? _genderLabel.Value : MobilePatientGenders.Unknown; }
      set
      {
        if (_genderLabel == null)
        {
          // A recreated pair gets an empty string, so any label text on the old pair is lost.
          _genderLabel = new MobileEnumStringPair<MobilePatientGenders>(value, string.Empty);
        }
        else
        { _genderLabel.Value = value; }
      }
    }

    /// <summary>
    /// This attribute displays date of the birth of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(9)]
    public DateTime DateOfBirth
    {
      get { return _dateOfBirth; }
      set { _dateOfBirth = value; }
    }

    /// <summary>
    /// This attribute displays alternate id of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(10)]
    public string AlternateId
    {
      get { return _alternateId; }
      set { _alternateId = value; }
    }

    /// <summary>
    /// This attribute displays encounter id of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(11)]
    public string EncounterId
    {
      get { return _encounterId; }
      set { _encounterId = value; }
    }

    /// <summary>
    /// This attribute displays life time id of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(12)]
    public string LifetimeId
    {
      get { return _lifetimeId; }
      set { _lifetimeId = value; }
    }

    /// <summary>
    /// This attribute indicates conflict state of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(13)]
    public MobileConflictStates ConflictState
    {
      get { return _conflictState; }
      set { _conflictState = value; }
    }

    /// <summary>
    /// This attribute indicates if HIS conflict is delayed.
    /// </summary>
    [DataMember]
    [ProtoMember(14)]
    public bool IsHisConflictDelayed
    {
      get { return _isHisConflictDelayed; }
      set { _isHisConflictDelayed = value; }
    }

    /// <summary>
    /// This attribute indicates paced state of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(15)]
    public MobilePacedState PacedState
    {
      // Same null handling as Gender: a null PacedLabel reads as Unknown and is recreated on the
      // first set.
      get { return _pacedLabel != null ? _pacedLabel.Value : MobilePacedState.Unknown; }
      set
      {
        if (_pacedLabel == null)
        {
          _pacedLabel = new MobileEnumStringPair<MobilePacedState>(value, string.Empty);
        }
        else
        { _pacedLabel.Value = value; }
      }
    }

    /// <summary>
    /// This attribute indicates if there is a paced conflict.
    /// </summary>
    [DataMember]
    [ProtoMember(16)]
    public bool IsPacedConflict
    {
      get { return _isPacedConflict; }
      set { _isPacedConflict = value; }
    }

    /// <summary>
    /// This attribute indicates patient categories like neonate, paediatrics or adult.
    /// </summary>
    [DataMember]
    [ProtoMember(17)]
    public MobilePatientCategories Category
    {
      get { return _category; }
      set { _category = value; }
    }

    /// <summary>
    /// This attribute indicates the admit state, like CAN_FREE, MUST_ADMIT or IN_USE.
    /// </summary>
    [DataMember]
    [ProtoMember(18)]
    public MobileAdmitStates AdmitState
    {
      get { return _admitState; }
      set { _admitState = value; }
    }

    /// <summary>
    /// This attribute contains the resuscitation status of the patient. possible values are FULL_CODE,DO_NOT_RESUSCITATE,NOT_APPLICABLE,UNKNOWN
    /// </summary>
    [DataMember]
    [ProtoMember(19)]
    public MobileResuscitationStatusValues ResuscitationStatus
    {
      // Same null handling as Gender: a null ResuscitationStatusLabel reads as Unknown and is
      // recreated on the first set.
      get { return _resuscitationStatusLabel != null ? _resuscitationStatusLabel.Value : MobileResuscitationStatusValues.Unknown; }
      set
      {
        if (_resuscitationStatusLabel == null)
        {
          _resuscitationStatusLabel = new MobileEnumStringPair<MobileResuscitationStatusValues>(value, string.Empty);
        }
        else
        {
          _resuscitationStatusLabel.Value = value;
        }
      }
    }

    /// <summary>
    /// This attribute displays height unit of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(20)]
    public MobileHeightUnits HeightUnit
    {
      get { return _heightUnitLabel != null ? _heightUnitLabel.Value : MobileHeightUnits.Unknown; }
      set
      {
        if (_heightUnitLabel == null)
        {
          _heightUnitLabel = new MobileEnumStringPair<MobileHeightUnits>(value, string.Empty);
        }
        else
        {
          _heightUnitLabel.Value = value;
        }
      }
    }

    /// <summary>
    /// This attribute displays weight unit of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(21)]
    public MobileWeightUnits WeightUnit
    {
      get { return _weightUnitLabel != null ? _weightUnitLabel.Value : MobileWeightUnits.Unknown; }
      set
      {
        if (_weightUnitLabel == null)
        {
          _weightUnitLabel = new MobileEnumStringPair<MobileWeightUnits>(value, string.Empty);
        }
        else
        {
          _weightUnitLabel.Value = value;
        }
      }
    }

    /// <summary>
    /// This attribute displays pressure unit of the patient.
    /// </summary>
    [DataMember]
    [ProtoMember(22)]
    public MobilePressureUnits PressureUnit
    {
      get { return _pressureUnit; }
      set { _pressureUnit = value; }
    }

    /// <summary>
    /// This attribute displays patient height measurement.
    /// </summary>
    [DataMember]
    [ProtoMember(23)]
    public float Height
    {
      get { return _height; }
      set { _height = value; }
    }

    /// <summary>
    /// This attribute displays patient weight measurement.
    /// </summary>
    [DataMember]
    [ProtoMember(24)]
    public float Weight
    {
      get { return _weight; }
      set { _weight = value; }
    }

    /// <summary>
    /// This attribute displays patient transport location.
    /// </summary>
    [DataMember]
    [ProtoMember(25)]
    public string TransportLocation
    {
      get { return _transportLocation; }
      set { _transportLocation = value; }
    }

    /// <summary>
    /// This attribute displays patient group details.
    /// </summary>
    [DataMember]
    [ProtoMember(26)]
    public string PatientGroup
    {
      get { return _patientGroup; }
      set { _patientGroup = value; }
    }

    /// <summary>
    /// This attribute displays patient group color.
    /// </summary>
    [DataMember]
    [ProtoMember(27)]
    public Color PatientGroupColor
    {
      get { return _patientGroupColor; }
      set { _patientGroupColor = value; }
    }

    /// <summary>
    /// This attribute displays patient screen note or screen message.
    /// </summary>
    [DataMember]
    [ProtoMember(28)]
    public string ScreenNote { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the weight unit label.
    /// </summary>
    [DataMember]
    [ProtoMember(29)]
    public MobileEnumStringPair<MobileWeightUnits> WeightUnitLabel
    {
      // WeightUnitLabel and WeightUnit share one backing field; assigning null here makes
      // WeightUnit read as Unknown.
      get { return _weightUnitLabel; }
      set { _weightUnitLabel = value; }
    }

    /// <summary>
    /// Gets or sets the gender label.
    /// </summary>
    [DataMember]
    [ProtoMember(30)]
    public MobileEnumStringPair<MobilePatientGenders> GenderLabel
    {
      get { return _genderLabel; }
      set { _genderLabel = value; }
    }

    /// <summary>
    /// Gets or sets the gender abbreviation.
    /// </summary>
    [DataMember]
    [ProtoMember(31)]
    public string GenderAbbrevation
    {
      get { return _genderAbbrevation; }
      set { _genderAbbrevation = value; }
    }

    /// <summary>
    /// Gets or sets the paced label.
    /// </summary>
    [DataMember]
    [ProtoMember(32)]
    public MobileEnumStringPair<MobilePacedState> PacedLabel
    {
      get { return _pacedLabel; }
      set { _pacedLabel = value; }
    }

    /// <summary>
    /// Gets or sets the height unit label.
    /// </summary>
    [DataMember]
    [ProtoMember(33)]
    public MobileEnumStringPair<MobileHeightUnits> HeightUnitLabel
    {
      get { return _heightUnitLabel; }
      set { _heightUnitLabel = value; }
    }

    /// <summary>
    /// Gets or sets the resuscitation status label.
    /// </summary>
    [DataMember]
    [ProtoMember(34)]
    public MobileEnumStringPair<MobileResuscitationStatusValues> ResuscitationStatusLabel
    {
      get { return _resuscitationStatusLabel; }
      set { _resuscitationStatusLabel = value; }
    }

    /// <summary>
    /// This attribute displays PPISID.
    /// </summary>
    [DataMember]
    [ProtoMember(35)]
    public string PpisId { get; set; } = string.Empty;

    /// <summary>
    /// Determines whether the specified object is equal.
    /// </summary>
    /// <param name="patientInfo">The source object.</param>
    /// <returns><c>True</c> if this instance is equal to the compare offset information; otherwise, <c>False</c>.</returns>
    public bool IsEqual(MobilePatientInfo patientInfo)
    {
      // Both sides are read through the null-safe enum getters, so a null label on either
      // instance reads as Unknown.
      return patientInfo.Id == _id &&
        patientInfo.DisplayName == _displayName &&
        patientInfo.PrimaryId == _primaryId &&
        patientInfo.Alias == _alias &&
        patientInfo.FirstName == _firstName &&
        patientInfo.LastName == _lastName &&
        patientInfo.MiddleName == _middleName &&
        patientInfo.Gender == Gender &&
        patientInfo.DateOfBirth == _dateOfBirth &&
        patientInfo.AlternateId == _alternateId &&
        patientInfo.EncounterId == _encounterId &&
        patientInfo.LifetimeId == _lifetimeId &&
        patientInfo.PacedState == PacedState &&
        patientInfo.IsPacedConflict == _isPacedConflict &&
        patientInfo.Category == _category &&
        patientInfo.ConflictState == _conflictState &&
        patientInfo.IsHisConflictDelayed == _isHisConflictDelayed &&
        patientInfo.AdmitState == _admitState &&
        patientInfo.ResuscitationStatus == ResuscitationStatus &&
        patientInfo.HeightUnit == HeightUnit &&
        patientInfo.WeightUnit == WeightUnit &&
        patientInfo.PressureUnit == _pressureUnit &&
        patientInfo.Height.Equals(_height) &&
        patientInfo.Weight.Equals(_weight) &&
        patientInfo.TransportLocation == _transportLocation &&
        patientInfo.PatientGroup == _patientGroup &&
        patientInfo.PatientGroupColor == _patientGroupColor &&
        patientInfo.ScreenNote == ScreenNote &&
        patientInfo.PpisId == PpisId;
    }

    /// <summary>
    /// Whether this is the patient with the given id (ids compare without regard to case).
    /// </summary>
    public bool IsSamePatient(string patientId)
    {
      return string.Equals(_id, patientId, StringComparison.OrdinalIgnoreCase);
    }
  }
}
