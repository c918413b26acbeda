/*
 * Lets the user review and change which beds are assigned to them. An expandable list adapter is
 * fed bed data from MobilityConnectionService, and a search field in the action bar filters that
 * adapter and expands every group. Saving sends the adapter's current assigned bed ids to the
 * service, shows a progress dialog and stores an exit action. OnAssignedBedsResponse runs that
 * action only while the dialog is still showing. Leaving by back, cancel, accept or a live view
 * location click goes through ExitScreen or the accept branch, which may save first. The adapter
 * lives from OnCreate to OnDestroy, so it and its search text survive view recreation, while
 * views, menu items and the dialog are released in OnDestroyView.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Android
{
    public class AllBedsFragment : CareTouchFragment, View.IOnClickListener
    {
        private ExpandableListView _allBedsList;
        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy, so it outlives each view and keeps
        /// SearchText across view recreation.
        /// </summary>
        private AllBedsExpandableListAdapter _adapater;
        private ProgressDialogEx _saveChangesProgressDialog;
        private AndroidX.AppCompat.Widget.SearchView _searchView;
        private IMenuItem _acceptMenuItem;
        private IMenuItem _cancelMenuItem;
        /// <summary>
        /// Makes the first group expand automatically only once per fragment instance, on the first
        /// OnStart that finds groups present.
        /// </summary>
        private bool _isInitialLoad = true;
        private ImageView _searchCloseButton;
        /// <summary>
        /// Set by SaveAndExit and run by OnAssignedBedsResponse; it is not cleared after running.
        /// </summary>
        private Action _exitAction;

        public AllBedsFragment()
        {
            RequiresPatientMonitoringConnection = true;
        }

        private void SaveAndExit(Action exitAction)
        {
            // The action is stored and the dialog started before the request is sent, because the
            // response handler only runs a stored action while this dialog is showing.
            _exitAction = exitAction;
            _saveChangesProgressDialog.Start();
            MobilityConnectionService.Instance.SetNewAssignedBeds(_adapater.GetCurrentAssignedBedIds());
        }

        private void ExitScreen(Action exitAction)
        {
            // When IsAssignedBedsChanged returns true for the adapter's current ids, exitAction
            // runs at once with no prompt; otherwise the dialog below offers Yes, which saves and
            // then exits, or No, which exits without saving.
            if (MobilityConnectionService.Instance.IsAssignedBedsChanged(_adapater.GetCurrentAssignedBedIds()))
            {
                exitAction();
                return;
            }

            var dialog = new SimpleDialogFragmentEx(new SimpleDialogFragmentArgs
            {
                TitleString = AppResx.ApplicationConfirm,
                MessageString = AppResx.AllBedsScreenSaveChangesPrompt,
                PositiveButtonString = AppResx.ApplicationYes,
                NegativeButtonString = AppResx.ApplicationNo
            });
            dialog.SetPositiveHandler((sender, e) =>
            {
                SaveAndExit(exitAction);
            });
            dialog.SetNegativeHandler((sender, e) =>
            {
                exitAction();
            });
            dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
        }

        private void OpenSearchView()
        {
            _acceptMenuItem.SetVisible(false);
            _cancelMenuItem.SetVisible(false);
            // Expands every group so that rows matching the search are not hidden inside collapsed
            // groups.
            for (int i = 0; i < _adapater.GroupCount; ++i)
            {
                _allBedsList.ExpandGroup(i);
            }

            // With a drawer toggle its indicator is switched off; without one the action bar shows
            // the up arrow instead. CloseSearchView restores this through
            // SetupBackButtonNavigation.
            if (BaseActivity.DrawerToggle is { } drawerToggle)
            {
                drawerToggle.DrawerIndicatorEnabled = false;
            }
            else
            {
                BaseActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            // Expands the search field only if it is still iconified.
            if (!_searchView.Iconified) return;

            _searchView.Iconified = false;
        }

        private void CloseSearchView(bool saveSearchText = false)
        {
            _acceptMenuItem.SetVisible(true);
            _cancelMenuItem.SetVisible(true);
            BaseActivity.SetupBackButtonNavigation();
            // The text is read before collapsing, because collapsing can clear the query and,
            // through OnSearchTextChanged, the adapter's SearchText; saveSearchText puts it back.
            var searchText = _adapater.SearchText;
            if (!_searchView.Iconified)
            {
                _searchView.OnActionViewCollapsed();
            }
            if (saveSearchText)
            {
                _adapater.SearchText = searchText;
            }
        }

        protected override bool HandleBackButtonPress()
        {
            // A back press first closes an open search and is consumed; only the next back press
            // goes through ExitScreen and pops the back stack.
            if (!_searchView.Iconified)
            {
                CloseSearchView();
                return true;
            }

            ExitScreen(() =>
            {
                Activity.SupportFragmentManager.PopBackStack();
            });
            return true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _adapater = new AllBedsExpandableListAdapter(Activity);
            _adapater.LiveViewLocationClicked += OnLiveViewLocationClicked;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar.Title = AppResx.AllBedsScreenTitle;
            var view = InflateWithLightTheme(Resource.Layout.content_all_beds, container);
            view.FindViewById<TextView>(Resource.Id.noSearchResultsText).Text = AppResx.ApplicationNoResult;
            _allBedsList = view.FindViewById<ExpandableListView>(Resource.Id.allBedsExpList);
            _allBedsList.SetAdapter(_adapater);

            // The dialog is created once per view. The 5000 argument is passed to ProgressDialogEx,
            // whose Timeout status brings up the no-response error in OnProgressDialogDismissed.
            if (_saveChangesProgressDialog == null)
            {
                _saveChangesProgressDialog = new ProgressDialogEx(Activity, 5000);
                _saveChangesProgressDialog.SetTitle(AppResx.EventDetailsActivityProgressDialogTitle);
                _saveChangesProgressDialog.SetMessage(AppResx.EventDetailsActivityProgressDialogDetails);
            }

            // Attached on each OnCreateView and detached in OnDestroyView, so each view has one
            // handler on its dialog.
            _saveChangesProgressDialog.Dismissed += OnProgressDialogDismissed;

            HasOptionsMenu = true;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Both service streams are subscribed in OnStart and added to OnStopDisposables,
            // pairing them with the stop side of the lifecycle.
            MobilityConnectionService.Instance.AssignedBedsResponse.Subscribe(OnAssignedBedsResponse).DisposeWith(OnStopDisposables);
            MobilityConnectionService.Instance.BedListReceivedSubject.Subscribe(OnBedListReceived).DisposeWith(OnStopDisposables);
            // If no bed list has arrived yet (GroupCount 0), the flag stays true and a later
            // OnStart tries again.
            if (_adapater.GroupCount > 0 && _isInitialLoad)
            {
                _allBedsList.ExpandGroup(0);
                _isInitialLoad = false;
            }
            
        }

        public override void OnStop()
        {
            // Dismisses the save dialog on stop; the stored exit action only runs while this
            // dialog is showing.
            _saveChangesProgressDialog.Dismiss();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            // _searchView is set only once the options menu has been created, so the search
            // cleanup is skipped if that never happened.
            if (_searchView is not null)
            {
                // Passing true keeps the adapter's search text, so OnCreateOptionsMenu reopens
                // search with it when the view is rebuilt.
                CloseSearchView(true);
                Dispose(_acceptMenuItem);
                Dispose(_cancelMenuItem);
                _searchView.QueryTextChange -= OnSearchTextChanged;
                _searchView.Close -= OnSearchViewClosed;
                _searchView.SetOnSearchClickListener(null);
                Dispose(_searchView);
                _searchView = null;
                Dispose(_searchCloseButton);
            }
            Dispose(_allBedsList);
            _allBedsList = null;
            _saveChangesProgressDialog.Dismissed -= OnProgressDialogDismissed;
            Dispose(_saveChangesProgressDialog);
            _saveChangesProgressDialog = null;
            
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            // Unhooks the handler attached in OnCreate before the adapter is disposed.
            _adapater.LiveViewLocationClicked -= OnLiveViewLocationClicked;
            Dispose(_adapater);
            base.OnDestroy();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.all_beds_view_menu, menu);
            _acceptMenuItem = menu.FindItem(Resource.Id.action_accept);
            _acceptMenuItem.SetTitle(AppResx.ApplicationSave);
            _cancelMenuItem = menu.FindItem(Resource.Id.action_cancel);
            _cancelMenuItem.SetTitle(AppResx.ApplicationCancel);
            var searchItem = menu.FindItem(Resource.Id.action_search);
            searchItem.SetTitle(AppResx.ApplicationSearch);
            // The fragment registers itself as the search click listener, so tapping the search
            // icon calls OnClick and then OpenSearchView.
            _searchView = (AndroidX.AppCompat.Widget.SearchView) searchItem.ActionView;
            _searchView.QueryTextChange += OnSearchTextChanged;
            _searchView.Close += OnSearchViewClosed;
            _searchView.SetOnSearchClickListener(this);
            _searchView.SetIconifiedByDefault(true);
            
            // Looks up AppCompat's built-in close button by its id to restyle it;
            // OnSearchTextChanged later changes its tint.
            _searchCloseButton = _searchView.FindViewById<ImageView>(AndroidX.AppCompat.Resource.Id.search_close_btn);
            _searchCloseButton.SetImageResource(Resource.Drawable.search_close);
            _searchCloseButton.SetColorFilter(global::Android.Graphics.Color.DarkGray);

            // A non-empty search text kept by the adapter reopens search and refills the query
            // without submitting it.
            var searchString = _adapater.SearchText;
            if (!string.IsNullOrEmpty(searchString))
            {
                OpenSearchView();
                _searchView.SetQuery(searchString, false);
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch(item.ItemId)
            {
                // Cancel pops the back stack without saving or prompting.
                case Resource.Id.action_cancel:
                    Activity.SupportFragmentManager.PopBackStack();
                    return true;
                case Resource.Id.action_accept:
                    // Accept pops at once when IsAssignedBedsChanged returns true; otherwise it
                    // saves and pops only when the assign response arrives while the progress
                    // dialog is showing.
                    if (MobilityConnectionService.Instance.IsAssignedBedsChanged(_adapater.GetCurrentAssignedBedIds()))
                    {
                        Activity.SupportFragmentManager.PopBackStack();
                        return true;
                    }
                    SaveAndExit(() =>
                    {
                        Activity.SupportFragmentManager.PopBackStack();
                    });
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void OnBedListReceived(MobileGetMyBedsResponse myBedsResponse)
        {
            // Service callbacks are moved to the UI thread before the adapter is touched.
            RunOnUiThread(() =>
            {
                _adapater.Set(myBedsResponse.UnitToPatients, myBedsResponse.AssignedBeds);
            });
        }

        private void OnAssignedBedsResponse(MobileAssignBedsResponse response)
        {
            RunOnUiThread(() =>
                          {
                              // The response content is not inspected; exit happens only if the
                              // save dialog is showing and an exit action has been stored.
                              if (_saveChangesProgressDialog.IsShowing && _exitAction is not null)
                              {
                                  _exitAction();
                              }
                          });
        }
        private void OnLiveViewLocationClicked(object sender, GenericEventArgs<BedSubscriptionInfo> args)
        {
            ExitScreen(() =>
            {
                // Navigation to the clicked bed's live view happens only once ExitScreen allows
                // leaving.
                var nextView = new LiveDataViewArguments();
                nextView.SubscriptionInfo = args.Object;
                BaseActivity.NavigationMgr.DisplayLiveViewScreen(nextView);
            });
        }

        private void OnProgressDialogDismissed(object sender, DismissedStatusEventArgs args)
        {
            // Success shows nothing; Timeout and Error each show an OK dialog with a different
            // message; any other status is ignored.
            switch (args.Status)
            {
                case DialogDismissStatuses.Success:
                    break;
                case DialogDismissStatuses.Timeout:
                    var dialog3 = new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsNoResponse, AppResx.ApplicationOk);
                    dialog3.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                    break;
                case DialogDismissStatuses.Error:
                    var dialog = new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsUnableToSend, AppResx.ApplicationOk);
                    dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                    break;
                default:
                    break;
            }
        }

        private void OnSearchTextChanged(object sender, AndroidX.AppCompat.Widget.SearchView.QueryTextChangeEventArgs args)
        {
            _adapater.SetSearchText(args.NewText);
            // The close button is tinted dark gray while the query is empty and light gray once
            // text is entered.
            if (string.IsNullOrEmpty(args.NewText))
            {
                _searchCloseButton.SetColorFilter(global::Android.Graphics.Color.DarkGray);
            }
            else
            {
                _searchCloseButton.SetColorFilter(global::Android.Graphics.Color.LightGray);
            }
            // Re-expands all groups after each filter change, since filtering can change the set
            // of groups.
            for (int i = 0; i < _adapater.GroupCount; ++i)
            {
                _allBedsList.ExpandGroup(i);
            }
        }

        public void OnClick(View v)
        {
            OpenSearchView();
        }

        private void OnSearchViewClosed(object sender, AndroidX.AppCompat.Widget.SearchView.CloseEventArgs e)
        {
            
        }
    }
}
