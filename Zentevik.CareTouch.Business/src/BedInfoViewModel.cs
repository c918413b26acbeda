using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    public partial class BedInfoViewModel : BaseViewModel
    {
        // These values come from time rule provided by the clinical safety team for defaulting to an appropriate age units
        private const int MinAgeInYears = 3;
        private const int MinAgeInMonths = 6;
        private const int MaxAgeInDays = 27;

        /// <summary>
        /// Keys shown in the short view; the expand icon also depends on whether anything outside
        /// this set exists.
        /// </summary>
        private readonly PatientDetailsKeys[] TopDetailsToDisplay = new[] { PatientDetailsKeys.PatientAge, PatientDetailsKeys.UnitLabel };

        private readonly LocalizationMgr _localize;
        private readonly IDeviceInfoHelper _deviceHelper;
        private readonly CareTouchCommunicationService _commService;
        private readonly ISingleBedSubscriberHandle _subscriberHandle;
        private readonly SingleBedSubscriber _bedSubscriber;
        private readonly AuthenticationMgr _authMgr;

        /// <summary>
        /// The first filter hides every item; it is replaced by the top-details filter in the
        /// constructor before the pipeline is connected.
        /// </summary>
        private readonly BehaviorSubject<Func<PatientInfoItemViewModel, bool>> _filterToggle = new BehaviorSubject<Func<PatientInfoItemViewModel, bool>>(x => false);
        private readonly SourceCache<PatientInfoItemViewModel, PatientDetailsKeys> _patientDetailsCache = new SourceCache<PatientInfoItemViewModel, PatientDetailsKeys>(x => x.ValueType);
        private readonly ReadOnlyObservableCollection<PatientInfoItemViewModel> _patientDetailsCollection;

        private EventLocation _location;

        private bool _isPicPatientData = false;

        // Determines the display order of properties
        private readonly OrderedDictionary<PatientDetailsKeys, int> _patientDetailsDisplayOrder = new OrderedDictionary<PatientDetailsKeys, int>()
        {
            { PatientDetailsKeys.Unknown, -1 },
            { PatientDetailsKeys.PatientAge, 0 },
            { PatientDetailsKeys.UnitLabel, 1 },
            { PatientDetailsKeys.InstitutionName, 2 },
            { PatientDetailsKeys.PatientIdSecondary, 4 },
            { PatientDetailsKeys.PatientIdEncounter, 5 },
            { PatientDetailsKeys.PatientIdLifetime, 6 },
            { PatientDetailsKeys.PatientResuscitationStatus, 7 },
            { PatientDetailsKeys.PatientPacedState, 8 },
            { PatientDetailsKeys.PatientGender, 9 },
            { PatientDetailsKeys.PatientHeight, 10 },
            { PatientDetailsKeys.PatientWeight, 11 },
            { PatientDetailsKeys.PatientOutcomeStatus, 12 },
            { PatientDetailsKeys.TransportLocation, 13 },
            { PatientDetailsKeys.ScreenNotes, 14 }
        };

        #region View Properties

        [ObservableAsProperty]
        public bool IsPrimaryIdVisible { get; }

        [ObservableAsProperty]
        public bool IsPatientNameHeaderVisible { get; }

        [ObservableAsProperty]
        public ExpandableIndicatorIconTypes ExpandableIconType { get; }

        [Reactive] public bool IsLoadingIndicatorVisible { get; private set; }
        [Reactive] public bool IsErrorMessageVisible { get; private set; }
        [Reactive] public string ErrorMessageText { get; private set; }
        [Reactive] public bool IsAssignmentsVisible { get; private set; }
        [Reactive] public bool IsTextAllButtonVisible { get; private set; }
        [Reactive] public bool IsCallButtonVisible { get; private set; }

        [Reactive] public string PatientNameHeader { get; private set; }
        [Reactive] public string PatientPrimaryId { get; private set; }

        [Reactive] public List<string> CallbackNumbers { get; private set; }
        [Reactive] public EventRoleList AssignmentsList { get; private set; }

        public string InstitutionName { get; private set; }
        public string UnitName { get; private set; }
        public string BedLabel { get; private set; }

        public string TextAllCargiversButtonText { get; }

        public ReactiveCommand<Unit, Unit> TextAllCaregiversCommand { get; }
        public ReactiveCommand<Unit, Unit> CallbackPatientCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayUnitInfoCommand { get; }
        public ReactiveCommand<int, Unit> CallbackMenuItemClickCommand { get; }

        // View toggle
        public ReactiveCommand<Unit, Unit> ToggleShowAllDetailsCommand { get; }
        #endregion

        #region Toggling data view
        public ReadOnlyObservableCollection<PatientInfoItemViewModel> PatientDetailsCollection => _patientDetailsCollection;
        #endregion

        public BedInfoViewModel(SinglePatientViewArguments viewArguments)
            : this(viewArguments,
                  RxApp.MainThreadScheduler,
                  MobilityConnectionService.Instance.GetBedSubscriber(viewArguments.BedInfo),
                  CareTouchCommunicationService.Instance,
                  AuthenticationMgr.Instance,
                  ComponentResolver.ResolveInterface<IDeviceInfoHelper>(),
                  LocalizationMgr.Instance)
        { }

        public BedInfoViewModel(SinglePatientViewArguments viewArguments,
                                System.Reactive.Concurrency.IScheduler mainScheduler,
                                ISingleBedSubscriberHandle subscriberHandle,
                                CareTouchCommunicationService commService,
                                AuthenticationMgr authMgr,
                                IDeviceInfoHelper deviceHelper,
                                LocalizationMgr localize) : base()
        {
            IsLoadingIndicatorVisible = true;
            ErrorMessageText = string.Empty;

            PatientNameHeader = string.Empty;
            PatientPrimaryId = string.Empty;
            CallbackNumbers = new List<string>();
            AssignmentsList = new EventRoleList();

            TextAllCargiversButtonText = AppResx.BedInfoTextAllCaregiversButton;

            _commService = commService;
            _authMgr = authMgr;
            // The handle is disposed together with this view model.
            _subscriberHandle = subscriberHandle.DisposeWith(Disposables);
            _bedSubscriber = subscriberHandle.BedSubscriber;
            _deviceHelper = deviceHelper;
            _localize = localize;

            InstitutionName = viewArguments.BedInfo.InstitutionName;
            UnitName = viewArguments.BedInfo.UnitLabel;
            BedLabel = viewArguments.BedInfo.BedLabel;

            TextAllCaregiversCommand = ReactiveCommand.Create(() => { return TextAllCaregiversImpl(); });
            CallbackPatientCommand = ReactiveCommand.Create(() => { return CallbackPatientImpl(); });
            DisplayUnitInfoCommand = ReactiveCommand.Create(() => { return DisplayUnitInfoImpl(); });
            CallbackMenuItemClickCommand = ReactiveCommand.Create<int>(x => CallbackMenuItemClickImpl(x));
            ToggleShowAllDetailsCommand = ReactiveCommand.Create(() => { return ToggleShowAllDetailsImpl(); });

            // Since these values are static and not subscribed to, we can just set the unit / institution info here
            UpdateValue(PatientDetailsKeys.UnitLabel, UnitName);
            UpdateValue(PatientDetailsKeys.InstitutionName, InstitutionName);

            // Need to initialize this with a bed label before the first location message comes in
            _location = new EventLocation(BedLabel);
            _location.MobileLabel = BedLabel;
            _location.Patient.DisplayName = viewArguments.PatientDisplayName;

            _commService.BedInfoResponseReceived.Subscribe(OnBedInfoReceived).DisposeWith(Disposables);
            _commService.AuthenticationResponseReceived.Subscribe(OnAuthenticationResponseReceived).DisposeWith(Disposables);

            var comparer = new GenericComparer<PatientInfoItemViewModel>((x, y) =>
            {
                // Every key stored in the cache must be in the display order dictionary, or this
                // lookup throws while sorting.
                var xOrder = _patientDetailsDisplayOrder[x.ValueType];
                var yOrder = _patientDetailsDisplayOrder[y.ValueType];
                return xOrder.CompareTo(yOrder);
            });
            // Pushed before Connect so the list first binds in the short view.
            _filterToggle.OnNext(DisplayTopPatientDetailsFilter);

            // DisposeMany disposes item view models when they are removed or replaced in the
            // cache.
            _patientDetailsCache.Connect()
                                .Filter(_filterToggle)
                                .Sort(comparer)
                                .Bind(out _patientDetailsCollection)
                                .DisposeMany()
                                .Subscribe()
                                .DisposeWith(Disposables);

            // Watch for changes in updates of PIC Patient data
            this.WhenAnyValue(vm => vm._bedSubscriber.LastPatientUpdate)
                .Where(x => x != null)
                .ObserveOn(mainScheduler)
                .Subscribe(OnPatientUpdate)
                .DisposeWith(Disposables);

            // Some sections (for example, the Patient Header) are supposed to only be shown once the corresponding data (i.e. Patient Name is a component of the Header, PatientID is another value in the header) comes in  
            // Instead of manually creating new Subscribe()'s that alter the IsVisible equivalent Observable, we just create an Observable based on the returned value and feed it through 'ToPropertyEx' to update the rest of the view
            this.WhenAnyValue(vm => vm.PatientPrimaryId, vm => vm.PatientNameHeader, (id, name) => 
                !string.IsNullOrEmpty(id) && !name.Contains(id)) 
                .ToPropertyEx(this, x => x.IsPrimaryIdVisible)
                .DisposeWith(Disposables);
                
            this.WhenAnyValue(vm => vm.PatientNameHeader)
                .Select(id => !string.IsNullOrEmpty(id))
                .ToPropertyEx(this, x => x.IsPatientNameHeaderVisible)
                .DisposeWith(Disposables);

            // Icon Type in the View Toggle, allows user to toggle between Full and Top Patient Details
            // Indicator
            _filterToggle.CombineLatest(_patientDetailsCache.CountChanged, (isFullDetails, numberOfAvailableDetails) =>
                    {
                        // All is true on an empty cache as well, so no expand icon is shown until
                        // some detail outside the top set is present.
                        if (_patientDetailsCache.Keys.All(x => TopDetailsToDisplay.Contains(x)))
                            return ExpandableIndicatorIconTypes.None;

                        // The Delegate == operator compares target and method, so a fresh
                        // conversion of the same method group matches the delegate held in the
                        // subject.
                        return (isFullDetails == (Func<PatientInfoItemViewModel, bool>)DisplayAllPatientDetailsFilter) ? 
                                ExpandableIndicatorIconTypes.EnableExpandedView : ExpandableIndicatorIconTypes.EnabledTopView;
                    })
                    .ToPropertyEx(this, x => x.ExpandableIconType)
                    .DisposeWith(Disposables);
        }
        public override void OnViewVisible()
        {
            // Subscriptions are only active while the view is shown, and every time it appears the
            // bed info is requested again.
            _subscriberHandle.Subscribe();
            RequestLatestData();
        }

        public override void OnViewHidden()
        {
            // Stops the bed subscription while the view is hidden; it is renewed in OnViewVisible.
            _subscriberHandle.Unsubscribe();

            // clear out callback numbers so we don't see a weird flash when re-entering view
            CallbackNumbers = new List<string>();
        }

        public void RequestLatestData()
        {
            _commService.SendBedInfoRequest(InstitutionName, UnitName, _location.Label);
        }

        #region Interface Action Impl
        private Unit TextAllCaregiversImpl()
        {
            // It is assumed that we'll start with the same users that are assigned to the bed's 
            // roles and then add or remove participants at the conversation screen.
            var viewArguments = new ConversationScreenArguments
            {
                UsersInConversation = GetAllAssignedUserIds(), 
            };

            NavigationMgr.DisplayConversation(viewArguments);
            return Unit.Default;
        }

        private Unit CallbackPatientImpl()
        {
            var bedPhoneNumbers = EventMessageHelper.GetAllPhoneNumbers(_location);

            // Several numbers fill the menu for the user to choose from, a single number is
            // dialled at once, and none does nothing.
            if (bedPhoneNumbers.Count > 1)
            {
                    // Before the user can select a callback number from the CallbackNumbers collection, we need to make sure that it is populated with the info the user needs to make callback decisions (Friendly Name + Phone Number vs Just Phone Number)
                    CallbackNumbers = bedPhoneNumbers.Select(x => x.Name).ToList();

                    // The Menu's visibility is a function of whether these numbers are present and we can async pass the callback number to the view from there
            }
            else if (bedPhoneNumbers.Count == 1)
            {
                var caregiverNumber = bedPhoneNumbers[0].Number; 
                _deviceHelper.StartVoiceCall(caregiverNumber);
            }

            return Unit.Default;
        }

        private Unit DisplayUnitInfoImpl()
       {
            NavigationMgr.DisplayUnitInfoScreen(UnitName, InstitutionName);
            return Unit.Default;
        }

        private Unit CallbackMenuItemClickImpl(int itemNum)
        {
            var bedPhoneNumbers = EventMessageHelper.GetAllPhoneNumbers(_location);

            // The numbers are read again from the current location, which a newer response may
            // have replaced since the menu was filled. An index beyond the list is ignored.
            if (itemNum < bedPhoneNumbers.Count) {
                var caregiverNumber = bedPhoneNumbers[itemNum].Number; 
                _deviceHelper.StartVoiceCall(caregiverNumber);
            }

            return Unit.Default;
        }

        private Unit ToggleShowAllDetailsImpl()
        {
            if (_filterToggle.Value == (Func<PatientInfoItemViewModel, bool>)DisplayAllPatientDetailsFilter)
            {
                _filterToggle.OnNext(DisplayTopPatientDetailsFilter);
            }
            else
            {
                _filterToggle.OnNext(DisplayAllPatientDetailsFilter);
            }

            return Unit.Default;
        }
        #endregion

        #region Business Logic
        private void OnAuthenticationResponseReceived(EventAuthenticationResponse authResponse)
        {
            // After a successful authentication the bed info is requested again.
            if (authResponse.Result.Result == EventResults.Success)
                RequestLatestData();
        }

        private void OnBedInfoReceived(BedInfoResponse response)
        {
            IsLoadingIndicatorVisible = false;

            if (response.Result.Result == EventResults.Success)
            {
                IsErrorMessageVisible = false;
                IsAssignmentsVisible = true;

                var institution = response.Institutions.FirstOrDefault();
                // The response counts only if its first institution and that institution's first
                // bed match by name or alias, ignoring case. Otherwise the response is ignored
                // apart from hiding the loading indicator.
                if (institution != null && (institution.Name.IsEqual(InstitutionName) || institution.Aliases.Contains(InstitutionName, StringComparer.OrdinalIgnoreCase)))
                {
                    var zone = institution.Zones.FirstOrDefault();
                    var bed = zone.Locations.FirstOrDefault();
                    if (bed != null && (bed.Label.IsEqual(_location.Label) || bed.AliasNames.Contains(_location.Label, StringComparer.OrdinalIgnoreCase)))
                    {
                        BedSubscriptionInfo newSubscriptionInfo = new BedSubscriptionInfo();
                        // Each chained assignment updates both the subscription info and the
                        // displayed property.
                        newSubscriptionInfo.BedLabel = BedLabel = bed.Label;
                        newSubscriptionInfo.BedAliases = bed.AliasNames;
                        newSubscriptionInfo.UnitLabel = UnitName = zone.Name;
                        newSubscriptionInfo.UnitAliases = zone.Aliases;
                        newSubscriptionInfo.InstitutionName = InstitutionName = institution.Name;
                        newSubscriptionInfo.InstitutionAliases = institution.Aliases;
                        UpdateValue(PatientDetailsKeys.UnitLabel, UnitName);
                        UpdateValue(PatientDetailsKeys.InstitutionName, InstitutionName);
                        _subscriberHandle.BedSubscriber.MergedBedSubscriptionInfo(newSubscriptionInfo);
                        _location = bed;
                        AssignmentsList = _location.Roles;
                        CallbackNumbers = new List<string>();
                        // The current user is already removed from this set, so the button needs
                        // at least two other assigned users.
                        IsTextAllButtonVisible = GetAllAssignedUserIds().Count > 1 && (!_authMgr.DisabledFeatures.HasFlag(ExcludedFeatures.CommunicationConversation));
                        IsCallButtonVisible = EventMessageHelper.GetAllPhoneNumbers(_location).Count > 0;

                        // Only override Patient Data values if we do not ALREADY have PIC Patient data
                        if (!_isPicPatientData) {
                            PatientNameHeader = _location.Patient.DisplayName;
                        }

                        // If no name is available, but there is a phone number, the header show Bed number so user knows who they are calling
                        if (IsCallButtonVisible && string.IsNullOrEmpty(PatientNameHeader))
                        {
                            PatientNameHeader = _location.GetDisplayBedLabel();
                        }

                        // Only override Patient Data values if we do not ALREADY have PIC Patient data
                        if (!_isPicPatientData) {
                            PatientPrimaryId = _location.Patient.PrimaryId;
                            SetPatientDob(_location.Patient.Dob);
                         }
                    }
                }
            }
            else
            {
                if (response.Result.Result == EventResults.BedInfoNotFound)
                    ErrorMessageText = string.Format(AppResx.ErrorBedInfoNotFound, _location.GetDisplayBedLabel());
                else
                    ErrorMessageText = response.Result.ResultText;

                IsErrorMessageVisible = true;
                IsAssignmentsVisible = false;
            }

            // clear out callback numbers so we don't see a weird flash when re-entering view
            CallbackNumbers = new List<string>();
        }

        private void OnPatientUpdate(MobilePatientUpdateResponse patientUpdate)
        {
            // Mark that we now have has PIC Patient data
            _isPicPatientData = true;

            var info = patientUpdate.Patient.Info;

            // An empty name keeps the current header, which may be the bed label.
            if (!string.IsNullOrEmpty(info.DisplayName)) {
                PatientNameHeader = info.DisplayName;
            }

            // Unlike the name, the id is always replaced, even with an empty value.
            PatientPrimaryId = info.PrimaryId;
            SetPatientDob(info.DateOfBirth);
            UpdateValue(PatientDetailsKeys.PatientIdSecondary, info.AlternateId);
            UpdateValue(PatientDetailsKeys.PatientIdEncounter, info.EncounterId);
            UpdateValue(PatientDetailsKeys.PatientIdLifetime, info.LifetimeId);
            UpdateValue(PatientDetailsKeys.PatientResuscitationStatus, info.ResuscitationStatus);
            UpdateValue(PatientDetailsKeys.PatientPacedState, info.PacedLabel);
            UpdateValue(PatientDetailsKeys.PatientGender, info.GenderLabel);
            UpdateValue(PatientDetailsKeys.PatientOutcomeStatus, info.Category);
            UpdateValue(PatientDetailsKeys.TransportLocation, info.TransportLocation);
            UpdateValue(PatientDetailsKeys.ScreenNotes, info.ScreenNote);

            // NaN means no value; in that case the entry is left empty with no unit text.
            var height = float.IsNaN(info.Height) ? string.Empty : info.Height.ToString();
            if (!string.IsNullOrEmpty(height))
            {
                height += " " + GetLocalizedValue(info.HeightUnitLabel);
            }
            UpdateValue(PatientDetailsKeys.PatientHeight, height);

            var weight = float.IsNaN(info.Weight) ? string.Empty : info.Weight.ToString();
            if (!string.IsNullOrEmpty(weight))
            {
                weight += " " + GetLocalizedValue(info.WeightUnitLabel);
            }
            UpdateValue(PatientDetailsKeys.PatientWeight, weight);
        }
        #endregion


        #region Formatting Helpers
        private Zentevik.Platform.GuidList GetAllAssignedUserIds(bool includeStandardDevices = false)
        {
            GuidHashSet assignedPhoneUsers = new GuidHashSet();
            // Null roles are skipped, and the hash set removes users who hold more than one role.
            foreach (var role in _location.Roles)
            {
                if (role != null)
                {
                    assignedPhoneUsers.UnionWith(GetAllAssignedUserIds(role, includeStandardDevices));
                }
            }

            GuidList result = new GuidList();
            result.AddRange(assignedPhoneUsers);

            return result;
        }

        private Zentevik.Platform.GuidHashSet GetAllAssignedUserIds(EventRole role, bool includeStandardDevices = false)
        {
            GuidHashSet assignedPhoneUsers = EventMessageHelper.GetAllAssignedUserIds(role, includeStandardDevices, false);

            // don't include current user in the participant list -- he is included automatically
            assignedPhoneUsers.Remove(_authMgr.UserId);

            return assignedPhoneUsers;
        }

        // Helper function used to get properly capitalized and localized strings from the LocalText tag of any Enum Data in MobileEnumStringPair.
        // Should be the default method of sending out localized versions of Mobile Enums data.
        private string GetLocalizedValue<T>(MobileEnumStringPair<T> enumStringPair) where T : Enum
        {
            // We don't want to localize these values
            if (string.IsNullOrEmpty(enumStringPair.DisplayValue))
            {
                // An Unknown enum with no display text shows as an empty string.
                if (enumStringPair.Value.ToString().IsEqual("Unknown"))
                    return string.Empty;

                return enumStringPair.Value.GetLocalizedValue();
            }

            return enumStringPair.DisplayValue;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Shows a value in the detail row of its key: an empty value takes the row away, a row
        /// already shown keeps its place and gets the new value.
        /// </summary>
        private void UpdateValue(PatientDetailsKeys type, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                _patientDetailsCache.RemoveKey(type);
                return;
            }

            var item = _patientDetailsCache.Lookup(type);
            if (item.HasValue)
            {
                item.Value.Value = value;
            }
            else
            {
                _patientDetailsCache.AddOrUpdate(new PatientInfoItemViewModel
                {
                    ValueType = type,
                    Label = type.GetLocalizedValue(),
                    Value = value
                });
            }
        }

        private void UpdateValue<T>(PatientDetailsKeys type, MobileEnumStringPair<T> enumStringPair) where T : Enum
        {
            var format = GetLocalizedValue(enumStringPair);
            UpdateValue(type, format);
        }

        // Overloaded with an Enum Helper that provides a display value for the Enum, eliminating the literal value of the enum from the View
        private void UpdateValue(PatientDetailsKeys type, Enum enumValue)
        {
            var value = string.Empty;

            // Unknown values show as an empty string instead of localized text.
            if (!enumValue.ToString().IsEqual("Unknown"))
            {
                value = enumValue.GetLocalizedValue();
            }

            UpdateValue(type,value);
        }

        private void SetPatientDob(DateTime dateOfBirth)
        {
            // DateTime.MinValue stands for no birth date and gives an empty age entry.
            var dob = dateOfBirth == DateTime.MinValue ? string.Empty : EventMessageHelper.GetFormattedShortDate(dateOfBirth, _localize.GetCultureInfo());
            int age;
            AgeUnits units;
            
            // if we have a dob, also compute the age and add to string
            if (!string.IsNullOrEmpty(dob) && DobToAge(dateOfBirth, out age, out units))
            {
                dob = $"{dob} ({age} {units.GetLocalizedValue()})"; 
            }

            UpdateValue(PatientDetailsKeys.PatientAge, dob);
        }

        private bool DobToAge(DateTime dob, out int age, out AgeUnits unit)
        {
            // Save today's date.
            var today = DateTime.Now.Date;
 
            // Calculate the age.
            var year = today.Year - dob.Year;
            var month = today.Month - dob.Month;
            var day = today.Day - dob.Day;

            // TotalDays is negative only for a birth moment later than now, which is what the
            // check below relies on.
            var diff = DateTime.Now.Subtract(dob);

            // A birth date later than now gives no age, so SetPatientDob shows the date alone.
            if (diff.TotalDays < 0)
            {
                age = 0;
                unit = AgeUnits.Unknown;
                return false;
            }

            // A birthday later in the month than today means the current month is not yet
            // complete, so one month is taken back.
            if (day < 0)
                month--;

            // Borrows a year when the birth month is later in the year than today, leaving month
            // in 0..11.
            if (month < 0)
            {
                month += 12;
                year--;
            }

            // Worked example: today is month 3 day 10 and the birth was month 11 day 20 of the
            // previous year. That gives year 1, month -8 and day -10. The day borrow makes month
            // -9, then the year borrow makes month 3 and year 0, so allMonths is 3.
            var allMonths = (year * 12) + month;

            // defaults according to time rule
            if (year >= MinAgeInYears)
            {
                age = year;
                unit = AgeUnits.Years;
            }
            else if (allMonths >= MinAgeInMonths)
            {
                age = allMonths;
                unit = AgeUnits.Months;
            }
            else if (diff.Days <= MaxAgeInDays)
            {
                age = diff.Days;
                unit = AgeUnits.Days;
            }
            else // can only be Weeks since years/months/days were rejected  
            {
                // Only ages of 28 days up to just under 6 months reach this branch. For example,
                // 111 days shows as 15 weeks, because integer division drops the remainder.
                age = diff.Days/7;
                unit = AgeUnits.Weeks;
            }
            return true;
        }
        #endregion
        #region Toggling

        // Filter that controls what fields are displayed
        bool DisplayAllPatientDetailsFilter(PatientInfoItemViewModel item)
        {
            return true;
        }


        // Filter that controls what fields are displayed
        bool DisplayTopPatientDetailsFilter(PatientInfoItemViewModel item)
        {
            return TopDetailsToDisplay.Contains(item.ValueType);
        }

        #endregion
    }
}
