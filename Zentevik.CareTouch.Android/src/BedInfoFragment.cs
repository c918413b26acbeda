/*
 * Shows one bed's patient header, detail rows and assignments list, all driven by a
 * BedInfoViewModel built from JSON fragment arguments. The view model and both adapters are
 * created in OnCreate and live until OnDestroy. Widgets, bindings and the call popup are rebuilt
 * in each OnCreateView and released in OnDestroyView. ReactiveUI bindings push view-model state
 * into widget visibility and text, and route taps to commands. The call popup is filled from
 * CallbackNumbers, and a pick is passed back to the view model as the index of the chosen number.
 */
using System;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using ReactiveUI;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

namespace Zentevik.CareTouch.Android
{
    public class BedInfoFragment : CareTouchFragmentReactive<BedInfoViewModel>, PopupMenu.IOnMenuItemClickListener
    {
        /// <summary>
        /// Adapter for the assignments list; it also receives the separately inflated header view
        /// through SetHeaderView.
        /// </summary>
        AssignmentsRecyclerViewAdapter _adapter;

        LinearLayoutManager _assignmentsLayoutManager;

        /// <summary>
        /// Adapter for the patient detail rows inside the header.
        /// </summary>
        PatientInfoListAdapter _patientIdsAdapater;

        LinearLayoutManager _patientIdsLayoutManager;

        ProgressBar _progressBar;

        View _headerView;

        TextView _patientNameView;

        TextView _primaryIdView;

        View _callButton;

        Button _textAllButton;

        TextView _errorMessageView;

        /// <summary>
        /// Popup anchored to the call button, listing callback numbers whose item ids are their
        /// list indexes.
        /// </summary>
        PopupMenu _callMenu;

        View _dividerView;

        ImageView _expandableIndicator;

        RecyclerView _patientDetailsList;

        RecyclerView _assignmentsList;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The view model is built once per fragment instance from the JSON string stored under
            // this argument key, so the key must be set before the fragment is created.
            ViewModel = new BedInfoViewModel(JsonConvert.DeserializeObject<SinglePatientViewArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments")));

            _adapter = new AssignmentsRecyclerViewAdapter(this);
            // Fed by a DynamicData change set over PatientDetailsCollection; DisposeMany disposes
            // detail items when they are removed or the subscription ends.
            _patientIdsAdapater = new PatientInfoListAdapter(ViewModel.PatientDetailsCollection.ToObservableChangeSet().DisposeMany());
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = InflateWithLightTheme(Resource.Layout.bedinfo_view, container);
            // The header has its own layout and is not part of the returned view; it is handed to
            // the assignments adapter at the end of this method.
            _headerView = InflateWithLightTheme(Resource.Layout.bedinfo_header_view, container);

            _assignmentsList = view.FindViewById<RecyclerView>(Resource.Id.patients_list);
            _patientDetailsList = _headerView.FindViewById<RecyclerView>(Resource.Id.id_list);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.loading_progress_bar);
            _callButton = _headerView.FindViewById<View>(Resource.Id.call_button);
            _errorMessageView = view.FindViewById<TextView>(Resource.Id.error_message);
            _patientNameView = _headerView.FindViewById<TextView>(Resource.Id.patient_name);
            _primaryIdView = _headerView.FindViewById<TextView>(Resource.Id.patient_primary_id);
            _textAllButton = _headerView.FindViewById<Button>(Resource.Id.text_all_button);
            _dividerView = _headerView.FindViewById<View>(Resource.Id.horizontal_divider);
            _expandableIndicator = _headerView.FindViewById<ImageView>(Resource.Id.id_list_expandable_indicator);
            _headerView.FindViewById<TextView>(Resource.Id.assignments_title).Text = AppResx.BedInfoScreenAssignmentsHeaderTitle;

            _assignmentsLayoutManager = new LinearLayoutManager(Activity);
            _patientIdsLayoutManager = new LinearLayoutManager(Activity);
            _assignmentsList.SetLayoutManager(_assignmentsLayoutManager);
            _patientDetailsList.SetLayoutManager(_patientIdsLayoutManager);
            _assignmentsList.SetAdapter(_adapter);
            _patientDetailsList.SetAdapter(_patientIdsAdapater);

            // The theme wrapper gives the popup the dark popup style while the fragment itself
            // uses the light theme.
            var wrapper = new ContextThemeWrapper(Activity, Resource.Style.CareTouchDark_PopupMenu);
            _callMenu = new PopupMenu(wrapper, _callButton);
            _callMenu.SetOnMenuItemClickListener(this);
            _textAllButton.Text = ViewModel.TextAllCargiversButtonText;

            // Every binding and subscription is added to OnDestroyViewDisposables, so each one
            // lasts only as long as this view and a fresh set is made on each OnCreateView.
            this.OneWayBind(ViewModel, vm => vm.IsLoadingIndicatorVisible, view => view._progressBar.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            this.OneWayBind(ViewModel, vm => vm.IsAssignmentsVisible, view => view._assignmentsList.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            this.OneWayBind(ViewModel, vm => vm.IsErrorMessageVisible, view => view._errorMessageView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            this.OneWayBind(ViewModel, vm => vm.IsCallButtonVisible, view => view._callButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.IsTextAllButtonVisible, view => view._textAllButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.ErrorMessageText, view => view._errorMessageView.Text)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.PatientNameHeader, view => view._patientNameView.Text)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.IsPatientNameHeaderVisible, view => view._patientNameView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.PatientPrimaryId, view => view._primaryIdView.Text)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.IsPrimaryIdVisible, view => view._primaryIdView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            // The divider shares the name header's flag, so it appears and disappears with the
            // patient name.
            this.OneWayBind(ViewModel, vm => vm.IsPatientNameHeaderVisible, view => view._dividerView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            this.BindCommand(ViewModel, vm => vm.CallbackPatientCommand, view => view._callButton, nameof(_callButton.Click))
                .DisposeWith(OnDestroyViewDisposables);
            this.BindCommand(ViewModel, vm => vm.TextAllCaregiversCommand, view => view._textAllButton, nameof(_textAllButton.Click))
                .DisposeWith(OnDestroyViewDisposables);
            this.BindCommand(ViewModel, vm => vm.ToggleShowAllDetailsCommand, view => view._expandableIndicator, nameof(_expandableIndicator.Click))
                .DisposeWith(OnDestroyViewDisposables);
            // None hides the indicator. Expanded shows close_x and returns early, and NotExpanded
            // shows expand_help. Visibility is set before the icon is chosen.
            ViewModel.WhenAnyValue(vm => vm.ExpandableIconType).Subscribe(
                x =>
                {
                    _expandableIndicator.SetIsVisible(x != ExpandableIndicatorIconTypes.None);
                    if (x == ExpandableIndicatorIconTypes.Expanded)
                    {
                        _expandableIndicator.SetImageResource(Resource.Drawable.close_x);
                        return;
                    }

                    if (x == ExpandableIndicatorIconTypes.NotExpanded)
                    {
                        _expandableIndicator.SetImageResource(Resource.Drawable.expand_help);
                    }
                })
                .DisposeWith(OnDestroyViewDisposables);
            ViewModel.WhenAnyValue(x => x.AssignmentsList)
                .Subscribe(
                    x =>
                    {
                        // The whole assignments collection is handed to the adapter each time the
                        // property changes.
                        _adapter.SetAssignments(x);
                    })
                .DisposeWith(OnDestroyViewDisposables);

            ViewModel.WhenAnyValue(x => x.CallbackNumbers)
                .Subscribe(
                    numbers =>
                    {
                        // Any open popup is dismissed first. An empty list leaves it closed and
                        // keeps its previous items. A non-empty list replaces them and opens it.
                        // For example, two numbers give items with ids 0 and 1, and picking the
                        // second sends 1 to the view model.
                        _callMenu.Dismiss();
                        if (numbers.Count > 0)
                        {
                            _callMenu.Menu.Clear();
                            for (int i = 0; i < numbers.Count; i++)
                            {
                                _callMenu.Menu.Add(0, i, i, numbers[i]);
                            }

                            _callMenu.Show();
                        }
                    })
                .DisposeWith(OnDestroyViewDisposables);

            // The header is attached only after all its widgets have been found and bound.
            _adapter.SetHeaderView(_headerView);

            return view;
        }

        protected override void OnRefreshView()
        {
            // The view model is asked for fresh data before the base refresh logic runs.
            ViewModel.RequestLatestData();
            base.OnRefreshView();
        }

        public override void OnDestroyView()
        {
            // Both adapters clear their views before the lists and widgets they reference are
            // passed to Dispose. The adapters themselves survive until OnDestroy.
            _patientIdsAdapater.ClearViews();
            _adapter.ClearViews();
            Dispose(_patientDetailsList);
            Dispose(_patientIdsLayoutManager);
            Dispose(_assignmentsList);
            Dispose(_assignmentsLayoutManager);
            Dispose(_callButton);
            Dispose(_textAllButton);
            Dispose(_patientNameView);
            Dispose(_primaryIdView);
            Dispose(_headerView);
            Dispose(_progressBar);
            Dispose(_errorMessageView);
            Dispose(_callMenu);
            Dispose(_dividerView);
            Dispose(_expandableIndicator);
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            // The view model goes first, then the adapters created in OnCreate, which outlive any
            // single view.
            ViewModel.Dispose();
            Dispose(_patientIdsAdapater);
            Dispose(_adapter);
            base.OnDestroy();
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            // Execute returns a cold observable, so Subscribe is what actually runs the command.
            // The item id is the index given when the popup was filled. Returning true marks the
            // click as handled.
            ViewModel.CallbackMenuItemClickCommand.Execute(item.ItemId).Subscribe();
            return true;
        }
    }
}
