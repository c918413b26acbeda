/*
 * Shows a dialog where the user picks filter and sort options for events, driven by an
 * EventFilterPopupViewModel built from the supplied arguments. The constructor creates the view
 * model and both list adapters before any view exists. OnCreateDialog later inflates the layout,
 * attaches those adapters to two RecyclerViews, and wires labels, visibility and the Save and
 * Cancel buttons to the view model. Every binding and the dismissal subscription are added to the
 * view model's Disposables rather than to a view-scoped container. OnDestroy disposes the view
 * model first and then releases the widget wrappers.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;

using DynamicData;
using DynamicData.Binding;

using Zentevik.CareTouch.Business;

using ReactiveUI;
using ReactiveUI.AndroidX;

namespace Zentevik.CareTouch.Android
{
    using Widget = global::Android.Widget;

    public class EventFilterPopupFragment : ReactiveDialogFragment<EventFilterPopupViewModel>
    {
        private readonly EventFilterListAdapater _filterAdapter;
        RecyclerView _filterRecyclerView;
        LinearLayoutManager _filterLayoutManager;

        private readonly EventSortListAdapter _sortAdapter;
        RecyclerView _sortRecyclerView;
        LinearLayoutManager _sortLayoutManager;

        Widget.Button _applyButton;
        Widget.Button _cancelButton;
        TextView _filterTitle;

        public EventFilterPopupFragment(SortFilterPopupArguments args, EventsViewModel eventsViewModel)
        {
            // The view model is created here rather than in OnCreateDialog so that the adapters
            // below can be built from its collections straight away.
            ViewModel = new EventFilterPopupViewModel(args);
            ViewModel.EventsViewModel = eventsViewModel;

            // The filter list is fed as a DynamicData change set, and DisposeMany disposes each
            // filter item when it is removed or when the subscription ends. The sort adapter
            // instead receives the collection itself.
            _filterAdapter = new EventFilterListAdapater(ViewModel.FilterItemCollection.ToObservableChangeSet().DisposeMany());
            _sortAdapter = new EventSortListAdapter(ViewModel.SortItemCollection);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Inflated with a null parent because the AlertDialog, not a container view, hosts
            // this layout; it is handed to the builder through SetView below.
            var view = Activity.LayoutInflater.Inflate(Zentevik.CareTouch.Android.Resource.Layout.event_filter_popup, null);

            _filterRecyclerView = view.FindViewById<RecyclerView>(Zentevik.CareTouch.Android.Resource.Id.filterTable);
            _sortRecyclerView = view.FindViewById<RecyclerView>(Zentevik.CareTouch.Android.Resource.Id.sortTable);
            _applyButton = view.FindViewById<Widget.Button>(Zentevik.CareTouch.Android.Resource.Id.save_button);
            _cancelButton = view.FindViewById<Widget.Button>(Zentevik.CareTouch.Android.Resource.Id.cancel_button);
            _filterTitle = view.FindViewById<Widget.TextView>(Zentevik.CareTouch.Android.Resource.Id.filteredBy);

            var sortTitle = view.FindViewById<Widget.TextView>(Zentevik.CareTouch.Android.Resource.Id.sortingBy);

            _sortLayoutManager = new LinearLayoutManager(Activity);
            _sortRecyclerView.SetAdapter(_sortAdapter);
            _sortRecyclerView.SetLayoutManager(_sortLayoutManager);
            _sortRecyclerView.NestedScrollingEnabled = true;

            _filterLayoutManager = new LinearLayoutManager(Activity);
            _filterRecyclerView.SetAdapter(_filterAdapter);
            _filterRecyclerView.SetLayoutManager(_filterLayoutManager);
            _filterRecyclerView.NestedScrollingEnabled = true;

            var dialogBuilder = new AlertDialog.Builder(Activity);
            dialogBuilder.SetView(view);
            var alert = dialogBuilder.Create();

            sortTitle.Text = ViewModel.SortByText;
            _filterTitle.Text = ViewModel.FilterByText;
            _applyButton.Text = ViewModel.SaveText;
            _cancelButton.Text = ViewModel.CancelText;

            // Both the filter list and its heading use Gone rather than Invisible when
            // IsFilterTableVisible is false, so they take up no space in the layout.
            this.OneWayBind(ViewModel, vm => vm.IsFilterTableVisible, view => view._filterRecyclerView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.IsFilterTableVisible, view => view._filterTitle.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(ViewModel.Disposables);

            //Bindings
            this.BindCommand(ViewModel, vm => vm.CancelCommand, x => x._cancelButton, nameof(_cancelButton.Click))
                    .DisposeWith(ViewModel.Disposables);
            // BindCommand hooks the button's Click event to the command, so Save runs
            // SaveChangesCommand and nothing else.
            this.BindCommand(ViewModel, vm => vm.SaveChangesCommand, x => x._applyButton, nameof(_applyButton.Click))
                    .DisposeWith(ViewModel.Disposables);
            
            // Subscriptions

            ViewModel.DismissPopup.Subscribe(x => { Dismiss(); })
                .DisposeWith(ViewModel.Disposables);
            
            return alert;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Dismissing on every pause means the popup never survives the activity going to the
            // background and has to be opened again afterwards.
            Dismiss();
        }

        public override void OnDestroy()
        {
            // The view model is disposed first, then the Java-backed buttons, RecyclerViews,
            // adapters and layout managers, and base.OnDestroy runs last.
            ViewModel.Dispose();

            //views
            _applyButton.Dispose();
            _cancelButton.Dispose();

            //adapters
            _filterRecyclerView.Dispose();
            _filterAdapter.Dispose();
            _filterLayoutManager.Dispose();

            _sortRecyclerView.Dispose();
            _sortAdapter.Dispose();
            _sortLayoutManager.Dispose();

            _filterTitle.Dispose();

            base.OnDestroy();
        }
    }
}
