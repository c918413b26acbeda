/*
 * Shows the staff assignments for one institution and unit passed in through the fragment's
 * arguments, fetching them from the communication service and rendering the reply in a
 * RecyclerView with a header row. OnCreate reads the two names and builds the adapter,
 * OnCreateView wires up the list, header, progress bar and "not found" text, and OnStart
 * subscribes to unit-info and authentication replies before sending the request. Replies go to
 * OnUnitInfoReceived, which fills the adapter only when the returned institution and zone match
 * the requested names. UpdateUI then decides whether the "Text All" button is shown, and a
 * successful login sends the request again.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using CareEvent.EventCommunication.Model;
using System;
using System.Linq;
using Android.Widget;
using Android.Content;
using System.Reactive.Disposables;
using AndroidX.Fragment.App;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Displays a list of all assignments (patients or workflows and their user) for specific institution and unit. Clicking "Text All" button the page is switched to conversation window with all caregivers for this institution/unit.
    /// </summary>
    public class UnitInfoFragment : CareTouchFragment
    {
        /// <summary>
        /// Callers must put both strings into the fragment's Arguments bundle, because OnCreate
        /// reads them with no fallback.
        /// </summary>
        public const string UnitLabelKey = "PatientLiveView.UnitLabel";
        public const string InstitutionNameKey = "PatientLiveView.InstitutionNameKey";

        private readonly AuthenticationMgr _authMgr = AuthenticationMgr.Instance;
        private AssignmentsRecyclerViewAdapter _adapter;
        private LinearLayoutManager _layoutManager;
        private RecyclerView _assignmentsList;
        private View _assignmentsListHeader;
        private string _institution = string.Empty;
        private string _unit = string.Empty;
        private Button _textAllButton;
        private ProgressBar _progressBar;
        private TextView _noUnitFound;
        /// <summary>
        /// Stays true until the first unit-info reply arrives, and decides whether the spinner or
        /// the list header is visible.
        /// </summary>
        private bool _isInitialLoad = true;

        private void UpdateUI()
        {
            _progressBar.SetIsVisible(_isInitialLoad);
            _assignmentsListHeader.SetIsVisible(!_isInitialLoad);
            if (!_isInitialLoad)
            {
                // The button needs more than one assigned user and messaging left enabled. For
                // example, with user IDs {a, b} the count is 2 and the button shows, but with a
                // single user it stays hidden.
                bool isTextAllVisible = _adapter.GetAllAssignedUserIds().Count > 1 && !_authMgr.DisabledFeatures.HasFlag(ExcludedFeatures.Messages);
                _textAllButton.SetIsVisible(isTextAllVisible);
            }
        }

        private void RequestLatestData()
        {
            // The unit label travels in the Zone field, and the reply comes back asynchronously
            // through UnitInfoResponseReceived rather than from this call.
            GenericRequest request = new GenericRequest();
            request.RequestType = GenericRequestTypes.RequestUnitInfo;
            request.Institution = _institution;
            request.Zone = _unit;
            CareTouchCommunicationService.Instance.SendMessage(request);
        }

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The adapter is built here rather than in OnCreateView, so it survives view
            // recreation and keeps its assignments until OnDestroy.
            _adapter = new AssignmentsRecyclerViewAdapter(this);
            _institution = Arguments.GetString(InstitutionNameKey);
            _unit = Arguments.GetString(UnitLabelKey);
            _isInitialLoad = true;
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            BaseActivity.SupportActionBar.Title = _unit;

            // The list and its header are inflated separately. The header is handed to the
            // adapter, so the Text All button lives inside the list's header row.
            View? view = InflateWithLightTheme(Resource.Layout.UnitInfo_Fragment, container);
            _assignmentsList = view.FindViewById<RecyclerView>(Resource.Id.UnitInfo_Fragment_RecyclerView);
            _assignmentsList.SetAdapter(_adapter);
            _layoutManager = new LinearLayoutManager(Activity);
            _assignmentsList.SetLayoutManager(_layoutManager);

            _assignmentsListHeader = InflateWithLightTheme(Resource.Layout.AssignmentsListHeader, container);
            _adapter.SetHeaderView(_assignmentsListHeader);

            _textAllButton = _assignmentsListHeader.FindViewById<Button>(Resource.Id.UnitInfo_ListHeader_TextAllButton);
            _textAllButton.Text = AppResx.BedInfoTextAllCaregiversButton;
            _textAllButton.Click += OnTextAllClicked;

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.UnitInfo_ProgressBar);
            _noUnitFound = view.FindViewById<TextView>(Resource.Id.UnitInfo_NoUnitFoundTextView);

            // On a first display this shows the spinner. If the view is recreated after data
            // arrived, the header and button state are restored instead.
            UpdateUI();
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Register for unit info responses and authentication responses
            CareTouchCommunicationService.Instance.UnitInfoResponseReceived.Subscribe(OnUnitInfoReceived).DisposeWith(OnStopDisposables);
#pragma warning disable RxSubscription // Project uses Reactive Programming
            // Both subscriptions are collected in OnStopDisposables, so each OnStart adds a fresh
            // pair rather than stacking handlers.
            CareTouchCommunicationService.Instance.AuthenticationResponseReceived.Subscribe(OnAuthenticationResponseReceived).DisposeWith(OnStopDisposables);
#pragma warning restore RxSubscription // Project uses Reactive Programming
            // The request is sent only after subscribing, so the handlers are attached before the
            // reply arrives. Every OnStart sends it again, which refreshes the list when the
            // fragment returns to the foreground.
            RequestLatestData();
        }

        public override void OnDestroyView()
        {
            // Only view-bound objects are released here. The adapter is kept for the next
            // OnCreateView.
            _textAllButton.Click -= OnTextAllClicked;
            Dispose(_assignmentsList);
            Dispose(_layoutManager);
            Dispose(_textAllButton);
            Dispose(_progressBar);
            Dispose(_noUnitFound);
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            Dispose(_adapter);
            base.OnDestroy();
        }

        private void OnUnitInfoReceived(UnitInfoResponse response)
        {
            // Any reply, whether it succeeds or fails, ends the initial-load state.
            _isInitialLoad = false;
            _progressBar.SetIsVisible(false);
            // On not-found, pressing OK in the dialog pops this fragment off the back stack. The
            // else branch below also writes the message into the text view behind the dialog.
            if (response.Result.Result == EventResults.UnitInfoNotFound)
            {
                SimpleDialogFragmentArgs args = new SimpleDialogFragmentArgs()
                {
                    TitleString = AppResx.ApplicationError,
                    MessageString = string.Format(AppResx.ErrorUnitInfoNotFound, _unit),
                    PositiveButtonString = AppResx.ApplicationOk
                };

                SimpleDialogFragmentEx dialog = new SimpleDialogFragmentEx(args);
                dialog.SetPositiveHandler((object? _, DialogClickEventArgs _) =>
                {
                    Activity.SupportFragmentManager.PopBackStackImmediate();
                });
                dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
            }

            if (response.Result.Result == EventResults.Success)
            {
                _noUnitFound.SetIsVisible(false);
                _assignmentsList.SetIsVisible(true);
                // Only the first institution and its first zone are checked. If either name
                // differs from the requested one, the list is shown but its contents are left
                // unchanged.
                EventInstitution? responseInstitution = response.Institutions.FirstOrDefault();
                if(responseInstitution is not null)
                {
                    if (StringHelper.IsEqual(responseInstitution.Name, _institution))
                    {
                        EventZone? responseUnit = responseInstitution.Zones.FirstOrDefault();
                        if (responseUnit is not null)
                        {
                            if (StringHelper.IsEqual(responseUnit.Name, _unit))
                            {
                                _adapter.SetAssignments(responseUnit.Roles);
                                UpdateUI();
                            }
                        }
                    }
                }
            }
            else
            {
                // General failures show the server's ResultText, but not-found replaces it with
                // the localized message containing the unit label.
                _noUnitFound.Text = response.Result.ResultText;
                if (response.Result.Result == EventResults.UnitInfoNotFound)
                {
                    _noUnitFound.Text = string.Format(AppResx.ErrorUnitInfoNotFound, _unit);
                }
                _noUnitFound.SetIsVisible(true);
                _assignmentsList.SetIsVisible(false);
            }
        }

        private void OnTextAllClicked(object? sender, EventArgs e)
        {
            ConversationScreenArguments launchArgs = new ConversationScreenArguments();

            // Get all UserIds in the unit.
            launchArgs.UsersInConversation = _adapter.GetAllAssignedUserIds();
            // The conversation includes every user ID currently held by the adapter, the same set
            // whose count controls the button's visibility.
            BaseActivity.NavigationMgr.DisplayConversation(launchArgs);
        }

        /// <summary>
        /// When the login response is successful re-request unit info.
        /// </summary>
        private void OnAuthenticationResponseReceived(EventAuthenticationResponse authResponse)
        {
            // A successful login reloads the unit's assignments; failed logins are ignored here.
            if (authResponse.Result.Result == EventResults.Success)
            {
                RequestLatestData();
            }
        }
    }
}
