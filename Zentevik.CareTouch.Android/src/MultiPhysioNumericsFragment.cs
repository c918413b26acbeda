/*
 * Shows the live numerics of the bed named in the fragment's JSON arguments. OnCreate builds the
 * view model, gets the bed subscriber from the connection service and makes the adapter, all of
 * which outlive the view. OnCreateView builds a horizontal list with drag and swipe handling, and
 * binds the two buttons to the view model. OnDestroyView releases only the views, and OnDestroy
 * releases the view model, the subscription and the adapter.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DynamicData.Binding;
using Google.Android.Material.FloatingActionButton;
using Newtonsoft.Json;
using ReactiveUI;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Screen part showing one bed's live numerics as a row that can be reordered, trimmed and
    /// pressed for the numerics' controls; it is also the popup-menu host for its view model.
    /// </summary>
    public class MultiPhysioNumericsFragment : CareTouchFragmentReactive<NumericRendererViewModel>, ISimplePopupMenuViewer
    {
        /// <summary>
        /// Made in OnCreate rather than OnCreateView, so the same adapter serves each rebuilt view
        /// until OnDestroy disposes it.
        /// </summary>
        private PhysioNumericListAdapter _adapter;
        /// <summary>
        /// Holds the subscription to the bed; it is disposed in OnDestroy, after the view model.
        /// </summary>
        private ISingleBedSubscriberHandle _bedSubscriberHandle;
        private RecyclerView _recyclerView;
        private FloatingActionButton _addFab;
        private FloatingActionButton _refreshFab;

        public MultiPhysioNumericsFragment()
        {
            RequiresPatientMonitoringConnection = true;
        }

        protected override bool HandleBackButtonPress()
        {
            // The first back press in drag-drop mode only leaves that mode and is consumed by
            // returning true; the base handling runs only outside the mode.
            if (ViewModel.IsDragDropMode)
            {
                ViewModel.IsDragDropMode = false;
                return true;
            }
            return base.HandleBackButtonPress();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The bed subscription arrives as JSON under this argument key.
            var info = JsonConvert.DeserializeObject<BedSubscriptionInfo>(Arguments.GetString(IntentKeys.JsonSerializedArguments));
            // The fragment passes itself as the popup-menu viewer, so the view model's menus open
            // through ShowSimplePopupMenu.
            ViewModel = new NumericRendererViewModel(new NumericRendererViewArguments(), this);
            _bedSubscriberHandle = MobilityConnectionService.Instance.GetBedSubscriber(info);
            ViewModel.UpdateBedSubscriber(_bedSubscriberHandle.BedSubscriber);

            // The adapter follows each change of the view model's numerics collection.
            _adapter = new PhysioNumericListAdapter(ViewModel.NumericItemsCollection.ToObservableChangeSet(), true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.LayoutMultiPhysioNumerics, container, false);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.list_view);
            _addFab = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add);
            _refreshFab = view.FindViewById<FloatingActionButton>(Resource.Id.fab_rebuild);

            // The numerics stand in a row: they are dragged sideways to reorder and swiped up or
            // down to remove.
            var itemTouchHelper = new ItemTouchHelper(new ItemTouchHelperCallback(ViewModel, ItemTouchHelper.Left | ItemTouchHelper.Right, ItemTouchHelper.Up | ItemTouchHelper.Down));
            itemTouchHelper.AttachToRecyclerView(_recyclerView);

            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Horizontal, false));
            _recyclerView.SetAdapter(_adapter);

            // These bindings end with OnDestroyViewDisposables, so each new view binds afresh to
            // its own buttons.
            this.OneWayBind(ViewModel, vm => vm.IsAddNumericsButtonVisible, x => x._addFab.Visibility, visible => visible ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.IsResetNumericsButtonVisible, x => x._refreshFab.Visibility, visible => visible ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);
            this.BindCommand(ViewModel, vm => vm.ShowAvailableNumericsCommand, x => x._addFab, nameof(_addFab.Click))
                .DisposeWith(OnDestroyViewDisposables);
            this.BindCommand(ViewModel, vm => vm.ResetPhysioNumericsCommand, x => x._refreshFab, nameof(_refreshFab.Click))
                .DisposeWith(OnDestroyViewDisposables);

            return view;
        }

        public override void OnDestroyView()
        {
            // The adapter lets go of its views before the list and buttons are disposed; the
            // adapter itself lives on until OnDestroy.
            _adapter.ClearViews();
            Dispose(_recyclerView);
            Dispose(_addFab);
            Dispose(_refreshFab);
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            // The view model lets go of the bed before the subscription to it ends.
            ViewModel.Dispose();
            _bedSubscriberHandle.Dispose();
            Dispose(_adapter);
            base.OnDestroy();
        }

        public void ShowSimplePopupMenu(ReadOnlyObservableCollection<ISimplePopupMenuItem> items, ISimplePopupMenuItemClickHandler clickHandler)
        {
            // The menu opens anchored on the add button, themed with the PopupMenu style.
            var popupMenu = new SimplePopupMenuReactive(new ContextThemeWrapper(Context, Resource.Style.PopupMenu), _addFab, items, clickHandler);
            popupMenu.Show();
        }
    }
}
