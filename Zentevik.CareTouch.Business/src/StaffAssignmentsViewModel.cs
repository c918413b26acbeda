/*
 * Keeps a sorted, filtered list of unit, bed and delegation-warning items for staff assignments in
 * step with server responses, and handles clearing and saving them. When the view becomes visible
 * it subscribes to assignment and authentication responses and sends a get request for the
 * expanded units. Every assignment response dismisses the progress dialog and is then handled by
 * its result code and by the request id that was set on the outgoing clear or save request. Items
 * live in a SourceCache, and a DynamicData pipeline hides beds of collapsed units, sorts the rest
 * and binds them on the main scheduler. Child items call back through the public methods to assign
 * roles, toggle expansion, clear a unit or navigate.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using DynamicData.Binding;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CareEvent.EventCommunication.Model;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using Zentevik.Platform;
using Zentevik.CareTouch.InfoObjects;
using System.Text;

namespace Zentevik.CareTouch.Business
{
    public class StaffAssignmentsViewModel : BaseViewModel, IBaseStaffAssignmentsViewModelCommands
    {
        /// <summary>
        /// Passed to the progress dialog as its timeout; when the dialog is dismissed as timed out,
        /// the subscription in the constructor shows the no-response snackbar.
        /// </summary>
        const int ResponseTimeout = 6000;
        /// <summary>
        /// These three ids are set as RequestId on outgoing requests and compared with
        /// response.RequestId in OnStaffAssignmentsResponseReceived to pick the follow-up: local
        /// clear handling, a saved snackbar, or leaving the view.
        /// </summary>
        const string ClearStaffAssignmentsRequest = "ClearStaffAssignmentsRequest";
        const string SaveStaffAssignmentsRequest = "SaveStaffAssignmentsRequest";
        const string SaveAndExitStaffAssignmentsRequest = "SaveAndExitStaffAssignmentsRequest";

        readonly IScheduler _mainScheduler;
        readonly CareTouchCommunicationService _commService;
        readonly AuthenticationMgr _authMgr;
        /// <summary>
        /// Keyed by ItemId; UpdateAssignments looks unit items up by unit id and bed items by
        /// location id, so both kinds share one key space with the warning item.
        /// </summary>
        readonly SourceCache<IAssignmentItemViewModel, string> _assignmentsCache;
        /// <summary>
        /// Ids of units whose bed rows are shown; it drives both the list filter and which units a
        /// get request asks the server for.
        /// </summary>
        readonly SourceList<string> _expandedUnits;
        readonly ReadOnlyObservableCollection<IAssignmentItemViewModel> _assignmentItemsCollection;
        
        /// <summary>
        /// Units named in the latest clear request, kept until the response arrives so
        /// ProcessClearAssignments knows what was cleared; after a clear-all it holds a deferred
        /// LINQ query, so the cache is read when the query is enumerated.
        /// </summary>
        IEnumerable<string> _unitsToClear;
        /// <summary>
        /// Messages for bed changes the server did not apply, gathered from UpdateBed results and
        /// shown by ShowRejectedAssignmentChanges.
        /// </summary>
        readonly List<string> _serverRejectedChanges;
        /// <summary>
        /// Drops pending rejection messages before reloading, then asks only for the expanded
        /// units; the answer arrives through StaffAssignmentsResponseReceived.
        /// </summary>
        void RequestUpdateFromServer()
        {
            _serverRejectedChanges.Clear();

            StaffAssignmentsGetRequest getRequest = new StaffAssignmentsGetRequest();
            getRequest.RequestedUnitIds.AddRange(_expandedUnits.Items);
            _commService.SendMessage(getRequest);
        }

        /// <summary>
        /// Merges server data into the cache inside one Edit call, so the filter and sort
        /// downstream get a single change set; only beds already in the cache can report failures,
        /// new beds add none.
        /// </summary>
        List<string> UpdateAssignments(List<AssignmentInstitution> institutions)
        {
            List<string> failedUpdates = new List<string>();

            _assignmentsCache.Edit(source =>
            {
                // Unions institution names already on unit items with incoming names. Example:
                // cache holds units of "A", response brings "A" and "B", distinct count is 2, so
                // every unit handled in this pass shows its institution name.
                int institutionCount = source.Items.OfType<UnitAssignmentItemViewModel>().Select(x => x.InstitutionName)
                    .Concat(institutions.Select(x => x.Name)).Distinct().Count();

                foreach (AssignmentInstitution institution in institutions)
                {
                    foreach (AssignmentUnit unit in institution.Units)
                    {
                        // An id that is missing or held by a non-unit item goes to the else
                        // branch, where AddOrUpdate puts a new unit item under that key.
                        if (source.Lookup(unit.Id).HasValue && source.Lookup(unit.Id).Value is UnitAssignmentItemViewModel
                            unitViewModel)
                        {
                            unitViewModel.UpdateUnit(unit, institution.Name);
                            unitViewModel.IsInstitutionNameVisible = institutionCount > 1;
                        }
                        else
                        {
                            // A new unit starts expanded when its id is already in the expanded
                            // list, which keeps its state across reloads.
                            UnitAssignmentItemViewModel newItem = new UnitAssignmentItemViewModel(unit,
                                institution.Name, this, _authMgr,
                                _expandedUnits.Items.Contains(unit.Id));
                            source.AddOrUpdate(newItem);
                            newItem.IsInstitutionNameVisible = institutionCount > 1;
                        }

                        // Existing beds update in place and return messages for changes the server
                        // rejected; those are collected for the caller.
                        foreach (AssignmentLocation location in unit.Locations)
                        {
                            if (source.Lookup(location.Id).HasValue && source.Lookup(location.Id).Value is
                                BedAssignmentItemViewModel bedViewModel)
                            {
                                failedUpdates.AddRange(bedViewModel.UpdateBed(location, unit, institution));
                            }
                            else
                            {
                                source.AddOrUpdate(new BedAssignmentItemViewModel(location, unit, institution, this,
                                    _authMgr));
                            }
                        }
                    }
                }
            });

            return failedUpdates;
        }

        /// <summary>
        /// Writes a heading and then one line per rejected change into a single warning alert, then
        /// empties the list so each message appears only once.
        /// </summary>
        void ShowRejectedAssignmentChanges()
        {
            StringBuilder errorMessageSb = new StringBuilder();
            errorMessageSb.AppendLine(Resources.Resx.AppResx.ErrorStaffAssignmentFailedToUpdateRoles);
            _serverRejectedChanges.ForEach(x => errorMessageSb.AppendLine(x));
            AlertHandler.ShowAlert(Resources.Resx.AppResx.ApplicationWarning, errorMessageSb.ToString());
            _serverRejectedChanges.Clear();
        }

        /// <summary>
        /// Sends nothing until the user confirms; returns Unit so it can back a ReactiveCommand.
        /// </summary>
        Unit ClearAllAssignmentsImpl()
        {
            AlertHandler.ShowAlert(new AlertHandlerArguments()
            {
                Title = Resources.Resx.AppResx.ApplicationConfirm,
                Message = Resources.Resx.AppResx.StaffAssignmentClearAllConfirmMsg,
                PositiveButtonText = Resources.Resx.AppResx.ApplicationConfirm,
                NegativeButtonText = Resources.Resx.AppResx.ApplicationCancel,
                PositiveButtonAction = () =>
                {
                    ProgressDialog.Start();

                    // Takes every unit item in the cache, collapsed ones included.
                    _unitsToClear = _assignmentsCache.Items.Where(x => x.ItemType == AssignmentItemViewType.Unit).Select(x => x.ItemId);
                    StaffAssignmentsClearRequest clearRequest = new StaffAssignmentsClearRequest();
                    clearRequest.Units.AddRange(_unitsToClear);
                    // This id makes the response handler run ProcessClearAssignments instead of
                    // merging server data.
                    clearRequest.RequestId = ClearStaffAssignmentsRequest;

                    _commService.SendMessage(clearRequest);
                }
            });

            return Unit.Default;
        }

        /// <summary>
        /// Each item adds its pending changes into the shared request through the ref parameter and
        /// reports whether it had any; the result tells callers whether a request was sent.
        /// </summary>
        bool SaveAssignmentsImpl(bool exitAfterSave)
        {
            StaffAssignmentsUpdateRequest updateRequest = new StaffAssignmentsUpdateRequest
            {
                RequestId = exitAfterSave ? SaveAndExitStaffAssignmentsRequest : SaveStaffAssignmentsRequest
            };

            bool updatesExist = false;
            // Uses |= rather than ||, so every item is still asked after one reports changes;
            // short-circuiting would leave later items' changes out of the request.
            _assignmentsCache.Items.ForEach(x => updatesExist |= x.GetAssignmentChanges(ref updateRequest));

            if (updatesExist)
            {
                ProgressDialog.Start();
                _commService.SendMessage(updateRequest);
            }
            else
            {
                AlertHandler.ShowSnackbar(Resources.Resx.AppResx.StaffAssignmentsNoChangedDetected);
            }

            return updatesExist;
        }
        
        /// <summary>
        /// Probes items with a throwaway request and stops at the first one with changes to offer
        /// discard, save-and-exit or cancel; with no changes it leaves the view at once.
        /// </summary>
        Unit BackButtonImpl()
        {
            StaffAssignmentsUpdateRequest updateRequest = new StaffAssignmentsUpdateRequest();

            foreach (IAssignmentItemViewModel item in _assignmentsCache.Items)
            {
                if (item.GetAssignmentChanges(ref updateRequest))
                {
                    // Save-and-exit sends the SaveAndExit request id, so the view closes only when
                    // that response is a full Success.
                    AlertHandler.ShowAlert(new AlertHandlerArguments()
                    {
                        Title = Resources.Resx.AppResx.SaveChanges,
                        Message = Resources.Resx.AppResx.StaffAssignmentsSaveChangesMessage,
                        NegativeButtonText = Resources.Resx.AppResx.ApplicationDiscard,
                        NegativeButtonAction = () => NavigationMgr.ExitCurrentView(),
                        PositiveButtonText = Resources.Resx.AppResx.SaveAndExit,
                        PositiveButtonAction = () => SaveAssignmentsImpl(true),
                        NeutralButtonText = Resources.Resx.AppResx.ApplicationCancel,
                        NeutralButtonAction = () => AlertHandler.DismissAlert()
                    });
                    return Unit.Default;
                }
            }

            NavigationMgr.ExitCurrentView();
            return Unit.Default;
        }
        
        /// <summary>
        /// Starts true and is cleared after the first handled response; while true, a single-unit
        /// response auto-expands that unit and the empty-list text stays hidden.
        /// </summary>
        [Reactive] public bool IsLoadingIndicatorVisible { get; private set; }
        [Reactive] public bool IsClearAllButtonVisible { get; private set; }
        [Reactive] public bool IsSaveAssignmentsButtonVisible { get; private set; }
        [Reactive] public string StatusMessageText { get; private set; }

        public ReactiveCommand<Unit, Unit> ClearAllCommand { get; }
        public ReactiveCommand<Unit, bool> SaveAssignmentsCommand { get; }
        public ReactiveCommand<Unit, Unit> BackButtonCommand { get; }
        public ReadOnlyObservableCollection<IAssignmentItemViewModel> AssignmentItemsCollection => _assignmentItemsCollection;

        public string SaveButtonHintText { get; }
        public string ClearButtonHintText { get; }
        public ProgressDialogViewModel ProgressDialog { get; }

        /// <summary>
        /// Uses the shared communication and authentication singletons and the ReactiveUI
        /// main-thread scheduler.
        /// </summary>
        public StaffAssignmentsViewModel() : this(CareTouchCommunicationService.Instance, AuthenticationMgr.Instance, RxApp.MainThreadScheduler)
        {
        }
        
        
        /// <summary>
        /// Builds state, commands and the list pipeline; server responses are only subscribed in
        /// OnViewVisible.
        /// </summary>
        public StaffAssignmentsViewModel(CareTouchCommunicationService commService, AuthenticationMgr authMgr, IScheduler mainScheduler)
        {
            _assignmentsCache = new SourceCache<IAssignmentItemViewModel, string>(x => x.ItemId);
            _expandedUnits = new SourceList<string>();
            _unitsToClear = new List<string>();
            _serverRejectedChanges = new List<string>();
            IsLoadingIndicatorVisible = true;
            StatusMessageText = string.Empty;
            SaveButtonHintText = Resources.Resx.AppResx.SaveChanges;
            ClearButtonHintText = Resources.Resx.AppResx.ClearAllAssignments;
            ProgressDialog = new ProgressDialogViewModel(ResponseTimeout);

            _commService = commService;
            _authMgr = authMgr;
            _mainScheduler = mainScheduler;
            SaveAssignmentsCommand = ReactiveCommand.Create(() => SaveAssignmentsImpl(false));
            ClearAllCommand = ReactiveCommand.Create(ClearAllAssignmentsImpl);
            BackButtonCommand = ReactiveCommand.Create(BackButtonImpl);

            // Only a timeout shows the snackbar; dismissals for a received response or a hidden
            // view pass silently.
            ProgressDialog.Dismissed
                .Where(args => args.DismissReason == ProgressDialogDismissStatuses.TimedOut)
                .Subscribe(args => AlertHandler.ShowSnackbar(Resources.Resx.AppResx.ErrorsNoResponse))
                .DisposeWith(Disposables);

            ProgressDialog.DisposeWith(Disposables);

            var itemComparer = new GenericComparer<IAssignmentItemViewModel>((x, y) => x.CompareTo(y));

            // Rebuilds the predicate whenever the expanded list changes; StartWithEmpty gives
            // Filter an initial predicate with no units expanded, so all beds start hidden while
            // units and other items show.
            IObservable<Func<IAssignmentItemViewModel, bool>> expUnitsFilter =
                _expandedUnits.Connect().StartWithEmpty().ToCollection().Select(expandedUnitIds => new Func<IAssignmentItemViewModel, bool>(x =>
                {
                    if (x is BedAssignmentItemViewModel bedItem)
                    {
                        return expandedUnitIds.Contains(bedItem.UnitId);
                    }
                    
                    return true;
                }));
            
            // DisposeMany disposes items removed from the cache, sorting uses each item's
            // CompareTo, and ObserveOn places changes to the bound collection on the main
            // scheduler; 150 is the change count above which Sort and Bind apply a reset.
            _assignmentsCache.Connect().DisposeMany().Filter(expUnitsFilter)
                .Sort(itemComparer, SortOptimisations.None, 150).ObserveOn(mainScheduler).Bind(out _assignmentItemsCollection, 150)
                .Subscribe()
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Subscriptions made here go into HiddenStateDisposables rather than Disposables; the
        /// status text becomes the empty-list message only when no items are bound and loading has
        /// finished.
        /// </summary>
        public override void OnViewVisible()
        {
            //register for response/events related to this View.
            _commService.StaffAssignmentsResponseReceived.Subscribe(OnStaffAssignmentsResponseReceived).DisposeWith(HiddenStateDisposables);

            // Each successful authentication response reloads the expanded units' data.
            _commService.AuthenticationResponseReceived.Subscribe(OnAuthenticationResponseReceived)
                .DisposeWith(HiddenStateDisposables);

            //is there a need for a delegation warning?

            //check if current user is a delegate, to add a warning about valid duties
            this.WhenAnyValue(x => x._authMgr.DelegateStatus, x => x._authMgr.DelegateName,
                x => x._authMgr.DisabledFeatures, (status, @delegate, disabledFeatures) =>
                {
                    // A warning appears only for a current or upcoming delegation with a delegate
                    // name while CanCreateRemarks is not disabled; otherwise the empty result
                    // removes the warning item.
                    if (!((status == DelegationStatuses.Current || status == DelegationStatuses.Upcoming) &&
                          !string.IsNullOrEmpty(@delegate) &&
                          !disabledFeatures.HasFlag(ExcludedFeatures.CanCreateRemarks)))
                        return string.Empty;
                    return string.Format(Resources.Resx.AppResx.StaffAssignmentsPendingDelegationWarning, @delegate);
                }).ObserveOn(_mainScheduler).Subscribe(warningMsg =>
                {
                    if (string.IsNullOrEmpty(warningMsg))
                    {
                        _assignmentsCache.RemoveKey("DelegationWarningViewModel");
                    }
                    else
                    {
                        // Before the warning is added, every item resets its assignments to the
                        // server values.
                        _assignmentsCache.Items.ForEach(x => x.ResetAssignmentsToServer());
                        _assignmentsCache.AddOrUpdate(new DelegationWarningViewModel(this) {WarningMessage = warningMsg});    
                    }
                    
                }).DisposeWith(HiddenStateDisposables);

            //is there a need to change text fields regarding the empty list message?
            this.WhenAnyValue(x => x._assignmentItemsCollection.Count, x => x.IsLoadingIndicatorVisible,
                (count, visible) => count == 0 && !visible ? Resources.Resx.AppResx.ApplicationEmptyList : string.Empty)
                .Subscribe(text => StatusMessageText = text).DisposeWith(HiddenStateDisposables);

            // Sent after the response handlers are subscribed, so its answer is handled.
            RequestUpdateFromServer();
        }

        /// <summary>
        /// Dismissing as ReceivedResponse here keeps the timeout snackbar from appearing after the
        /// view is hidden.
        /// </summary>
        public override void OnViewHidden()
        {
            ProgressDialog.Dismiss(ProgressDialogDismissStatuses.ReceivedResponse);
        }

        void OnStaffAssignmentsResponseReceived(StaffAssignmentsResponse response)
        {
            ProgressDialog.Dismiss(ProgressDialogDismissStatuses.ReceivedResponse);

            switch (response.Result)
            {
                case AssignmentResultCode.Success:
                case AssignmentResultCode.PartialFailure:
                case AssignmentResultCode.UnitFailure:
                    // Only a full Success of a save-and-exit leaves the view; partial or unit
                    // failures fall through and stay.
                    if (StringHelper.IsEqual(response.RequestId, SaveAndExitStaffAssignmentsRequest) &&
                        response.Result == AssignmentResultCode.Success)
                    {
                        AlertHandler.ShowSnackbar(Resources.Resx.AppResx.StaffAssignmentsAssignmentsSaved);
                        NavigationMgr.ExitCurrentView();
                        return;
                    }
                    else
                    {
                        // Rejection messages kept from an earlier response are shown once a later
                        // response fully succeeds.
                        if (_serverRejectedChanges.Count > 0 && response.Result == AssignmentResultCode.Success)
                        {
                            ShowRejectedAssignmentChanges();
                        }

                        if (StringHelper.IsEqual(response.RequestId, SaveStaffAssignmentsRequest))
                        {
                            AlertHandler.ShowSnackbar(Resources.Resx.AppResx.StaffAssignmentsAssignmentsSaved);
                        }

                        List<string> failedUpdates = new List<string>();
                        // Clear responses skip the server merge; each item applies the clear
                        // locally for the units in _unitsToClear.
                        if (StringHelper.IsEqual(response.RequestId, ClearStaffAssignmentsRequest))
                        {
                            _assignmentsCache.Items.ForEach(x => x.ProcessClearAssignments(_unitsToClear));
                            AlertHandler.ShowSnackbar(Resources.Resx.AppResx.StaffAssignmentsAssignmentsCleared);
                        }
                        else
                        {
                            // On first load only: one institution with one unit whose locations
                            // were included gets that unit expanded. Example: unit "U1" with
                            // LocationsIncluded is added, so the filter shows its beds.
                            if (IsLoadingIndicatorVisible && response.Institutions.Count == 1)
                            {
                                AssignmentInstitution institution = response.Institutions.First();
                                if (institution.Units.Count == 1 && institution.Units.First().LocationsIncluded)
                                {
                                    _expandedUnits.Add(institution.Units.First().Id);
                                }
                            }

                            failedUpdates = UpdateAssignments(response.Institutions);
                            _serverRejectedChanges.AddRange(failedUpdates);
                        }

                        // Rejected beds cause a second save of changes still pending; UnitFailure
                        // without rejected beds lists FailUpdates, and PartialFailure without them
                        // shows a general error. Clear responses never have rejected beds here.
                        if (response.Result == AssignmentResultCode.UnitFailure ||
                            response.Result == AssignmentResultCode.PartialFailure)
                        {
                            if (failedUpdates.Count > 0)
                            {
                                // When nothing is left to save, SaveAssignmentsImpl shows its
                                // no-changes snackbar and then the rejected list is shown.
                                if (!SaveAssignmentsImpl(false))
                                {
                                    ShowRejectedAssignmentChanges();
                                }
                            }
                            else if (response.Result == AssignmentResultCode.UnitFailure)
                            {
                                StringBuilder errorMessageSb = new StringBuilder();
                                errorMessageSb.AppendLine(Resources.Resx.AppResx
                                    .ErrorStaffAssignmentFailedToUpdateUnits);
                                response.FailUpdates.ForEach(x => errorMessageSb.AppendLine(x));
                                AlertHandler.ShowAlert(Resources.Resx.AppResx.ApplicationError,
                                    errorMessageSb.ToString());
                            }
                            else
                            {
                                AlertHandler.ShowAlert(Resources.Resx.AppResx.ApplicationError,
                                    Resources.Resx.AppResx.ErrorStaffAssignmentFailure);
                            }
                        }
                    }

                    break;
                // Access errors go to the status text instead of an alert.
                case AssignmentResultCode.AccessError:
                    StatusMessageText = Resources.Resx.AppResx.ErrorStaffAssignmentPermissionError;
                    break;
                case AssignmentResultCode.LicenseError:
                    AlertHandler.ShowAlert(Resources.Resx.AppResx.ApplicationError,
                        Resources.Resx.AppResx.ErrorStaffAssignmentLicenseViolation);
                    break;
            }

            // Reached after each handled response, error codes included, so the auto-expand on
            // first load happens at most once.
            IsLoadingIndicatorVisible = false;
        }

        void OnAuthenticationResponseReceived(EventAuthenticationResponse response)
        {
            if (response.Result.Result == EventResults.Success)
            {
                RequestUpdateFromServer();
            }
        }
        #region ############################## Exposed Functions ##############################

        /// <summary>
        /// Every item is asked because &amp;= does not short-circuit; if any returns false, one
        /// assign-all warning is shown.
        /// </summary>
        public void SetRoleAsAssigned(string roleId, string unitId)
        {
            bool allRolesAssigned = true;
            foreach (IAssignmentItemViewModel item in _assignmentsCache.Items)
            {
                allRolesAssigned &= item.SetRoleAsAssigned(roleId, unitId);
            }

            if (!allRolesAssigned)
            {
                AlertHandler.ShowSnackbar(Resources.Resx.AppResx.StaffAssignmentAssignAllWarning);
            }
        }
        /// <summary>
        /// Remove returns false when the id is absent, so the id is then added; the filter reacts
        /// at once, and requestLocations reloads data whether the unit was opened or closed.
        /// </summary>
        public void ToggleUnitExpand(string unitId, bool requestLocations)
        {
            if (!_expandedUnits.Remove(unitId))
            {
                _expandedUnits.Add(unitId);    
            }
            
            if (requestLocations)
            {
                RequestUpdateFromServer();
            }
        }

        /// <summary>
        /// Same confirmation flow as clearing all, but _unitsToClear is replaced with just this
        /// unit before the request is sent.
        /// </summary>
        public void ClearUnitAssignments(string unitId, string unitName)
        {
            AlertHandler.ShowAlert(new AlertHandlerArguments()
            {
                Title = Resources.Resx.AppResx.ApplicationConfirm,
                Message = string.Format(Resources.Resx.AppResx.StaffAssignmentClearUnitConfirmMsg, unitName),
                PositiveButtonText = Resources.Resx.AppResx.ApplicationConfirm,
                NegativeButtonText = Resources.Resx.AppResx.ApplicationCancel,
                PositiveButtonAction = () =>
                {
                    ProgressDialog.Start();

                    _unitsToClear = new List<string>() { unitId };
                    StaffAssignmentsClearRequest clearRequest = new StaffAssignmentsClearRequest
                    {
                        RequestId = ClearStaffAssignmentsRequest,
                        Units = {unitId}
                    };

                    _commService.SendMessage(clearRequest);
                }
            });
        }

        /// <summary>
        /// Forwards to NavigationMgr with the given unit and institution.
        /// </summary>
        public void NavitateToUnitInfo(string unit, string institution)
        {
            NavigationMgr.DisplayUnitInfoScreen(unit, institution);
        }

        public void NavitateToBedInfo(SinglePatientViewArguments args)
        {
            NavigationMgr.DisplaySinglePatientViewScreen(args, false);
        }

        public void NavitateToMyStatus()
        {
            NavigationMgr.DisplayStatusScreen(false);
        }

        /// <summary>
        /// Each item decides whether its beds belong to the unit; items of other units ignore the
        /// call.
        /// </summary>
        public void FavoriteAllBedsInUnit(string unitId)
        {
            _assignmentsCache.Items.ForEach(x => x.FavoriteAllBedsInUnit(unitId));
        }
        #endregion
    }
}
