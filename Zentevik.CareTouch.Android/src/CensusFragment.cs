/*
 * Shows a census list of units and their patients' beds, filters it with a search view in the
 * action bar, and opens the single-patient screen when a bed is tapped. When started, it
 * subscribes to topology and authentication responses and asks the communication service for
 * topology; each topology reply refills the adapter and updates the progress and result-text state
 * through UpdateUI. A successful authentication response triggers another topology request. The
 * adapter is created in OnCreate and disposed in OnDestroy, so it outlives view recreation and
 * keeps the search text. CloseSearchView with saveSearchText set, followed by OnCreateOptionsMenu,
 * reopens the search with that text.
 */
using System;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using Zentevik.iX.MobilePhysioData;
using Color = Android.Graphics.Color;

namespace Zentevik.CareTouch.Android
{
  public class CensusFragment : CareTouchFragment, View.IOnClickListener
  {
    public CensusFragment()
    {
    }

    /// <summary>
    /// Created once per fragment instance, not per view, so the search text and data survive
    /// OnDestroyView and OnCreateView.
    /// </summary>
    private CensusExpandableListAdapter _adapater;
    private ExpandableListView _bedsExpandableList;
    private SearchView _searchView;
    private ImageView _searchCloseButton;
    private TextView _censusResultTextView;
    private ProgressBar _progressBar;

    /// <summary>
    /// Cleared by the first topology reply; it drives the progress bar until then.
    /// </summary>
    private bool _isInitialLoad = true;
    private bool _isPermissionError;

    private void UpdateUI()
    {
      // With the initial load still running and no permission error, the progress bar is shown and
      // the result text is hidden; after the first reply the bar is hidden and the text is shown.
      _progressBar.SetIsVisible(_isInitialLoad);

      _censusResultTextView.SetIsVisible(!_isInitialLoad || _isPermissionError);

      if (_isPermissionError)
      {
        _censusResultTextView.Text = AppResx.ErrorNoPermission;
      }
      else
      {
        _censusResultTextView.Text = AppResx.ApplicationNoResult;
      }
    }

    private void RequestTopologyData()
    {
      var genericRequest = new GenericRequest();
      genericRequest.RequestType = GenericRequestTypes.TopologyRefreshRequest;

      CareTouchCommunicationService.Instance.SendMessage(genericRequest);
    }

    private void OpenSearchView()
    {
      // Removing is handled in CloseSearchView.
      // ReSharper disable once ForCanBeConvertedToForeach
      for (var i = 0; i < _adapater.GroupCount; i++)
      {
        _bedsExpandableList.ExpandGroup(i);
      }

      BaseActivity.SupportActionBar.SetDisplayShowHomeEnabled(true);
      BaseActivity.DrawerToggle.DrawerIndicatorEnabled = false;

      // Only a collapsed search view is expanded; an already open one keeps its state.
      if (!_searchView.Iconified)
      {
        return;
      }

      _searchView.Iconified = false;
    }

    private void CloseSearchView(bool saveSearchText = false)
    {
      BaseActivity.SetupBackButtonNavigation();
      // Read before collapsing, because collapsing the action view clears its query, which fires
      // QueryTextChange with empty text and clears the adapter's search text.
      var text = _adapater.SearchText;
      if (!_searchView.Iconified)
      {
        _searchView.OnActionViewCollapsed();
      }

      if (saveSearchText)
      {
        // Restores the text cleared by the collapse, so OnCreateOptionsMenu can reopen the search
        // with it after the view is recreated.
        _adapater.SearchText = text;
      }
    }

    protected override bool HandleBackButtonPress()
    {
      // An open search consumes the back press by closing itself instead of navigating back.
      if (!_searchView.Iconified)
      {
        CloseSearchView();
        return true;
      }

      return base.HandleBackButtonPress();
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      _adapater = new CensusExpandableListAdapter(this);

      _isInitialLoad = true;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      BaseActivity.SupportActionBar.Title = AppResx.CensusScreenTitle;

      var rootView = InflateWithLightTheme(Resource.Layout.Fragment_Census, container);

      _bedsExpandableList = rootView.FindViewById<ExpandableListView>(Resource.Id.bedsExpandableList);
      _bedsExpandableList.SetAdapter(_adapater);
      _bedsExpandableList.ChildClick += OnBedSelected;

      _censusResultTextView = rootView.FindViewById<TextView>(Resource.Id.censusResultTextView);
      _censusResultTextView.Text = AppResx.ApplicationNoResult;

      _progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progressbar);

      UpdateUI();

      HasOptionsMenu = true;

      return rootView;
    }

    public override void OnStart()
    {
      base.OnStart();

      // Both subscriptions are added to OnStopDisposables, and every start requests the topology
      // again.
      CareTouchCommunicationService.Instance.TopologyResponseReceived.Subscribe(OnToplogyReceived).DisposeWith(OnStopDisposables);
      CareTouchCommunicationService.Instance.AuthenticationResponseReceived.Subscribe(OnAuthenticationResponseReceived).DisposeWith(OnStopDisposables);

      RequestTopologyData();
    }

    public override void OnStop()
    {
      base.OnStop();
    }

    public override void OnDestroyView()
    {
      if (_searchView != null)
      {
        // Passes true so the search text outlives this view. Handlers are detached before the
        // views are disposed.
        CloseSearchView(true);
        _searchView.QueryTextChange -= OnSearchTextChanged;
        _searchView.SetOnSearchClickListener(null);
        Dispose(_searchView);
        _searchView = null;
        Dispose(_searchCloseButton);
      }

      _bedsExpandableList.ChildClick -= OnBedSelected;
      Dispose(_bedsExpandableList);
      _bedsExpandableList = null;

      Dispose(_censusResultTextView);
      Dispose(_progressBar);

      base.OnDestroyView();
    }

    public override void OnDestroy()
    {
      Dispose(_adapater);
      base.OnDestroy();
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
      // Add generic menu items
      inflater.Inflate(Resource.Menu.overflow_menu, menu);

      // Add specific menu items
      var item = menu.FindItem(Resource.Id.actionSearch);
      item.SetTitle(AppResx.ApplicationSearch);
      _searchView = (SearchView)item.ActionView;
      _searchView.QueryTextChange += OnSearchTextChanged;
      // This fragment is the search-click listener, so tapping the search icon reaches OnClick and
      // then OpenSearchView.
      _searchView.SetOnSearchClickListener(this);
      _searchView.SetIconifiedByDefault(true);

      _searchCloseButton = _searchView.FindViewById<ImageView>(Resource.Id.search_close_btn);
      _searchCloseButton.SetImageResource(Resource.Drawable.cancel_icon);
      _searchCloseButton.SetColorFilter(Color.DarkGray);

      var searchText = _adapater.SearchText;
      // Reopens a search that was active before the view was recreated, without submitting the
      // query.
      if (!string.IsNullOrEmpty(searchText))
      {
        OpenSearchView();
        _searchView.SetQuery(searchText, false);
      }

      base.OnCreateOptionsMenu(menu, inflater);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      return base.OnOptionsItemSelected(item);
    }

    void OnToplogyReceived(TopologyResponse response)
    {
      if (response.Result.Result == EventResults.Success)
      {
        var units = EventMessageHelper.ConvertToMobileModel(EventMessageHelper.GetOrderedZonesWithInstitution(response.InstitutionList));
        // When InstitutionList is null, the lifted comparison is false, so institution names are
        // hidden; they are shown only for two or more institutions.
        _adapater.IsInstitutionNameVisible = response.InstitutionList?.Count > 1;
        _adapater.Set(units);

        // A single unit is expanded at once, since there is nothing to choose between.
        if (_adapater.GroupCount == 1)
        {
          _bedsExpandableList.ExpandGroup(0);
        }
      }
      else
      {
        // Reset on error
        _adapater.Set(new OrderedDictionary<MobileUnit, MobilePatientList>());
      }

      // Set from every reply, whether it succeeds or fails, so a later success clears an earlier
      // permission error.
      _isPermissionError = response.Result.Result == EventResults.PermissionDenied;
      _isInitialLoad = false;
      UpdateUI();
    }

    private void OnAuthenticationResponseReceived(EventAuthenticationResponse authResponse)
    {
      if (authResponse.Result.Result == EventResults.Success)
      {
        // After a successful authentication the topology is requested again, because earlier
        // requests may have been refused.
        RequestTopologyData();
      }
    }

    void OnBedSelected(object sender, ExpandableListView.ChildClickEventArgs args)
    {
      // Group and child positions index into the adapter's current filtered data, which gives the
      // patient and the unit of the tapped bed.
      var patient = _adapater.GetPatientAt(args.GroupPosition, args.ChildPosition);
      MobileUnit unit = _adapater.GetUnitAt(args.GroupPosition);

      var bedInfo = new BedSubscriptionInfo
      {
        BedLabel = patient.Bed.Label,
        MobileBedLabel = patient.Bed.MobileBedLabel,
        UnitLabel = unit.Name,
        InstitutionName = unit.InstitutionName
      };

      var spvArgs = new SinglePatientViewArguments
      {
        InitialSelectedTab = SinglePatientViewTabs.PatientInfo,
        BedInfo = bedInfo,
        PatientId = patient.Info.Id,
        PatientDisplayName = patient.Info.DisplayName
      };

      BaseActivity.NavigationMgr.DisplaySinglePatientViewScreen(spvArgs, false);
    }

    void OnSearchTextChanged(object sender, SearchView.QueryTextChangeEventArgs args)
    {
      // The adapter filters by the new text. The close button is dark gray while the query is
      // empty and light gray otherwise.
      _adapater.SetSearchText(args.NewText);
      if (string.IsNullOrEmpty(args.NewText))
      {
        _searchCloseButton.SetColorFilter(Color.DarkGray);
      }
      else
      {
        _searchCloseButton.SetColorFilter(Color.LightGray);
      }

      // Every group is expanded again, because filtering can change which groups exist.
      for (var i = 0; i < _adapater.GroupCount; i++)
      {
        _bedsExpandableList.ExpandGroup(i);
      }
    }

    public void OnClick(View v)
    {
      OpenSearchView();
    }
  }
}
