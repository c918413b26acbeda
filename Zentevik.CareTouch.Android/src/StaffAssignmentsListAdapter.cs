/*
 * Shows a staff member's assignments as a reactive list of three row kinds: unit headers, bed rows
 * and delegation warnings. The row kind comes from each view model's ItemType. Unit and bed rows
 * each hold a nested Flexbox list of roles, and every nested list draws from one shared pool of
 * role views. The adapter keeps every holder it creates, so ClearViews or Dispose can release
 * their bindings and views together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Flexbox;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DynamicData.Binding;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using ReactiveUI.AndroidX;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Rows come from a DynamicData change-set stream, and the base adapter assigns each holder's
    /// ViewModel when a row is bound.
    /// </summary>
    public class StaffAssignmentsListAdapter : ReactiveRecyclerViewAdapter<IAssignmentItemViewModel>
    {
        /// <summary>
        /// One pool shared by every nested roles list, so a role view scrolled out of one unit or
        /// bed row can be reused in another instead of being inflated again.
        /// </summary>
        private readonly RecyclerView.RecycledViewPool _rolesViewPool = new RecyclerView.RecycledViewPool();
        
        /// <summary>
        /// Holds every view holder this adapter has created, so their bindings and views are
        /// disposed in one place.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Disposes the tracked holders before the base adapter, so each holder's subscriptions end
        /// while the adapter still exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _disposables.Dispose();
            }

            base.Dispose(disposing);
        }

        public StaffAssignmentsListAdapter(IObservable<DynamicData.IChangeSet<IAssignmentItemViewModel>> backingList) 
            : base(backingList)
        {
            // Keeps up to 34 spare role-item views in the shared pool; beyond that, recycled role
            // views are dropped rather than kept.
            _rolesViewPool.SetMaxRecycledViews((int)StaffAssignmentsRolesAdapter.AssignmentItemTypes.RoleItem, 34);
        }

        /// <summary>
        /// Disposes all holders created so far and empties the role pool while leaving the adapter
        /// usable, so later rows get newly inflated holders.
        /// </summary>
        public void ClearViews()
        {
            // Clearing the composite disposes each tracked holder and removes it, unlike Dispose,
            // which also retires the composite itself.
            _disposables.Clear();
            _rolesViewPool.Clear();
        }

        public override int GetItemViewType(int position, IAssignmentItemViewModel viewModel)
        {
            // The view type is the row's ItemType value cast to int, which OnCreateViewHolder
            // compares against the same enum.
            return (int)viewModel.ItemType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder holder;

            // A bed row inflates the bed layout, and its nested roles list gets the shared pool.
            if (viewType == (int)StaffAssignmentsRolesAdapter.AssignmentItemTypes.BedAssignmentItem)
            {
                var view = LayoutInflater.From(parent.Context)
                                         .Inflate(Resource.Layout.StaffAssignmentBedItem, parent, false);
                holder = new BedAssignmentsListViewHolder(view, _rolesViewPool);
            }
            else if (viewType == (int)StaffAssignmentsRolesAdapter.AssignmentItemTypes.UnitAssignmentItem)
            {
                var view = LayoutInflater.From(parent.Context)
                                         .Inflate(Resource.Layout.StaffAssignmentUnitItem, parent, false);
                holder = new UnitAssignmentsListViewHolder(view, _rolesViewPool);
            }
            else
            {
                var view = LayoutInflater.From(parent.Context)
                                         .Inflate(Resource.Layout.StaffDelegationWarning, parent, false);
                holder = new DelegationWarningViewHolder(view);
            }

            // Every new holder is tracked so ClearViews and Dispose can reach it later; holders
            // are never removed from the set one by one.
            _disposables.Add(holder);

            return holder;
        }

        /// <summary>
        /// Unit header row: binds names, visibility flags and three commands, and feeds its own
        /// roles adapter from the view model's role collection.
        /// </summary>
        private class UnitAssignmentsListViewHolder : ReactiveRecyclerViewViewHolder<UnitAssignmentItemViewModel>
        {
            private readonly TextView _institutionNameView;
            private readonly TextView _unitNameView;
            private readonly View _expandCollapseView;
            private readonly ImageView _expandCollapseIcon;
            private readonly ImageButton _unitInfoButton;
            private readonly Button _clearAssignmentsButton;
            private readonly ProgressBar _loadingIndicator;
            private readonly RecyclerView _rolesList;
            private readonly FlexboxLayoutManager _layoutManager;
            private readonly StaffAssignmentsRolesAdapter _rolesAdapter;

            /// <summary>
            /// Owns every binding and subscription made in the constructor, so disposing it
            /// detaches the holder from whichever view model it last showed.
            /// </summary>
            private readonly CompositeDisposable _disposables;

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Bindings are torn down before the Java-backed views they write to are
                    // released.
                    _layoutManager.Dispose();
                    _rolesAdapter.Dispose();
                    _disposables.Dispose();

                    _institutionNameView.Dispose();
                    _unitNameView.Dispose();
                    _expandCollapseView.Dispose();
                    _expandCollapseIcon.Dispose();
                    _unitInfoButton.Dispose();
                    _clearAssignmentsButton.Dispose();
                    _loadingIndicator.Dispose();
                    _rolesList.Dispose();
                }
                
                base.Dispose(disposing);
            }

            /// <summary>
            /// Bindings are set up once here against the ViewModel property, not a fixed object, so
            /// they follow each view model the adapter later assigns to this recycled holder.
            /// </summary>
            public UnitAssignmentsListViewHolder(View view, RecyclerView.RecycledViewPool rolesViewPool)
                : base(view)
            {
                _disposables = new CompositeDisposable();
                _institutionNameView = view.FindViewById<TextView>(Resource.Id.institution_name);
                _unitNameView = view.FindViewById<TextView>(Resource.Id.unit_name);
                _expandCollapseView = view.FindViewById<View>(Resource.Id.toggle_show_beds_button);
                _expandCollapseIcon = view.FindViewById<ImageView>(Resource.Id.toggle_show_beds_icon);
                _unitInfoButton = view.FindViewById<ImageButton>(Resource.Id.unit_info_button);
                _clearAssignmentsButton = view.FindViewById<Button>(Resource.Id.clear_all_button);
                _loadingIndicator = view.FindViewById<ProgressBar>(Resource.Id.loading_indicator);
                _rolesList = view.FindViewById<RecyclerView>(Resource.Id.role_items_collection);
                _layoutManager = new FlexboxLayoutManager(view.Context);
                _rolesAdapter = new StaffAssignmentsRolesAdapter();
                
                // The layout manager and adapter are created per holder, but the recycled view
                // pool is shared across all unit and bed rows.
                _rolesList.SetLayoutManager(_layoutManager);
                _rolesList.SetAdapter(_rolesAdapter);
                _rolesList.SetRecycledViewPool(rolesViewPool);

                this.OneWayBind(ViewModel,
                                vm => vm.InstitutionName,
                                holder => holder._institutionNameView.Text,
                                view.Context)
                    .DisposeWith(_disposables);

                this.OneWayBind(ViewModel,
                                vm => vm.UnitName,
                                holder => holder._unitNameView.Text,
                                view.Context)
                    .DisposeWith(_disposables);

                // False maps to Gone, not Invisible, so a hidden spinner takes no space in the
                // header layout.
                this.OneWayBind(ViewModel,
                                vm => vm.IsLoadingIndicatorVisible,
                                holder => holder._loadingIndicator.Visibility,
                                value => value ? ViewStates.Visible : ViewStates.Gone)
                    .DisposeWith(_disposables);

                this.OneWayBind(ViewModel,
                                vm => vm.ClearAllButtonText,
                                holder => holder._clearAssignmentsButton.Text,
                                view.Context)
                    .DisposeWith(_disposables);

                // Hiding the institution name also collapses its space rather than leaving a blank
                // line.
                this.OneWayBind(ViewModel,
                                vm => vm.IsInstitutionNameVisible,
                                holder => holder._institutionNameView.Visibility,
                                value => value ? ViewStates.Visible : ViewStates.Gone)
                    .DisposeWith(_disposables);

                // The whole toggle area, not only the chevron icon, triggers the expand and
                // collapse command.
                this.BindCommand(ViewModel,
                                 vm => vm.ToggleShowBedsCommand,
                                 x => x._expandCollapseView,
                                 "Click")
                    .DisposeWith(_disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.NavigateToUnitInfoCommand,
                                 x => x._unitInfoButton,
                                 "Click")
                    .DisposeWith(_disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.ClearAllCommand,
                                 x => x._clearAssignmentsButton,
                                 "Click")
                    .DisposeWith(_disposables);

                // Fires once the holder has a view model and on each later change, swapping the
                // chevron between its up and down images.
                this.WhenAnyValue(view => view.ViewModel.IsToggleIconExpanded)
                    .Subscribe(isExpanded =>
                                {
                                    if (isExpanded)
                                    {
                                        _expandCollapseIcon.SetImageResource(Resource.Drawable.cheveronup);
                                    }
                                    else
                                    {
                                        _expandCollapseIcon.SetImageResource(Resource.Drawable.cheveron_down);
                                    }
                                })
                    .DisposeWith(_disposables);

                // Each time the role collection instance changes, the nested adapter gets a new
                // change-set stream built from it, so adds and removes in that collection reach
                // the roles list.
                this.WhenAnyValue(view => view.ViewModel.RoleItemsCollection)
                    .Subscribe(x => _rolesAdapter.SetBackingList(x.ToObservableChangeSet()))
                    .DisposeWith(_disposables);
            }
        }

        /// <summary>
        /// Bed row: a location label, a favourite star with two gestures, a bed-info link and its
        /// own nested roles list.
        /// </summary>
        private class BedAssignmentsListViewHolder : ReactiveRecyclerViewViewHolder<BedAssignmentItemViewModel>
        {
            private readonly TextView _bedLabelView;
            private readonly ImageView _favoritesIcon;
            private readonly View _navigateToBedInfoView;
            private readonly RecyclerView _rolesList;
            private readonly FlexboxLayoutManager _layoutManager;
            private readonly StaffAssignmentsRolesAdapter _rolesAdapter;

            private readonly CompositeDisposable _disposables;

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _layoutManager.Dispose();
                    _rolesAdapter.Dispose();
                    _disposables.Dispose();

                    _bedLabelView.Dispose();
                    _navigateToBedInfoView.Dispose();
                    _favoritesIcon.Dispose();
                    _rolesList.Dispose();
                }
                
                base.Dispose(disposing);
            }

            /// <summary>
            /// Built like the unit holder: the nested roles list uses its own Flexbox layout
            /// manager and adapter but the shared role view pool.
            /// </summary>
            public BedAssignmentsListViewHolder(View view, RecyclerView.RecycledViewPool rolesViewPool)
                : base(view)
            {
                _disposables = new CompositeDisposable();
                _bedLabelView = view.FindViewById<TextView>(Resource.Id.bed_label);
                _navigateToBedInfoView = view.FindViewById<View>(Resource.Id.navigate_to_bed_info_button);
                _favoritesIcon = view.FindViewById<ImageView>(Resource.Id.isfavorite_icon);
                _rolesList = view.FindViewById<RecyclerView>(Resource.Id.role_items_collection);
                _layoutManager = new FlexboxLayoutManager(view.Context);
                _rolesAdapter = new StaffAssignmentsRolesAdapter();

                _rolesList.SetLayoutManager(_layoutManager);
                _rolesList.SetAdapter(_rolesAdapter);
                _rolesList.SetRecycledViewPool(rolesViewPool);

                this.OneWayBind(ViewModel,
                                vm => vm.LocationDisplayName,
                                holder => holder._bedLabelView.Text,
                                view.Context)
                    .DisposeWith(_disposables);

                // A tap on the star toggles only this bed's favourite state.
                this.BindCommand(ViewModel,
                                 vm => vm.ToggleFavoriteBedCommand,
                                 x => x._favoritesIcon,
                                 "Click")
                    .DisposeWith(_disposables);

                // A long press on the same star runs the unit-wide command, so one view carries
                // two commands on different events.
                this.BindCommand(ViewModel,
                                 vm => vm.FavoriteAllBedsInUnitCommand,
                                 x => x._favoritesIcon,
                                 "LongClick")
                    .DisposeWith(_disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.NavigateToBedInfoCommand,
                                 x => x._navigateToBedInfoView,
                                 "Click")
                    .DisposeWith(_disposables);

                // Keeps the star in step with the favourite flag: a favourite bed gets the
                // selected star tinted gold, any other bed the unselected star tinted black.
                this.WhenAnyValue(view => view.ViewModel.IsFavoriteBed)
                    .Subscribe(isFavorite =>
                                {
                                    if (isFavorite)
                                    {
                                        _favoritesIcon.SetImageResource(Resource.Drawable.star_ic_selected);
                                        _favoritesIcon.SetColorFilter(Color.Gold);
                                    }
                                    else
                                    {
                                        _favoritesIcon.SetImageResource(Resource.Drawable.star_ic_notselected);
                                        _favoritesIcon.SetColorFilter(Color.Black);
                                    }
                                })
                    .DisposeWith(_disposables);

                // Replaces the roles adapter's source whenever the bed view model exposes a
                // different role collection.
                this.WhenAnyValue(view => view.ViewModel.RoleItemsCollection)
                    .Subscribe(x => _rolesAdapter.SetBackingList(x.ToObservableChangeSet()))
                    .DisposeWith(_disposables);
            }
        }

        /// <summary>
        /// Warning row whose only interaction is a tap anywhere on it.
        /// </summary>
        private class DelegationWarningViewHolder : ReactiveRecyclerViewViewHolder<DelegationWarningViewModel>
        {
            private readonly TextView _warningTextView;
            
            private readonly CompositeDisposable _disposables;

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _disposables.Dispose();
                    _warningTextView.Dispose();
                }
                
                base.Dispose(disposing);
            }

            public DelegationWarningViewHolder(View view)
                : base(view)
            {
                _disposables = new CompositeDisposable();
                _warningTextView = view.FindViewById<TextView>(Resource.Id.warning_message);

                // The command is bound to the holder's root item view rather than a child control,
                // so the whole row acts as the button.
                this.BindCommand(ViewModel,
                                 vm => vm.NavigateToMyStatusCommand,
                                 x => x.View,
                                 "Click")
                    .DisposeWith(_disposables);

                // The warning text follows the view model's message, so a recycled holder shows
                // the text of the row it now represents.
                this.OneWayBind(ViewModel,
                                vm => vm.WarningMessage,
                                holder => holder._warningTextView.Text,
                                view.Context)
                    .DisposeWith(_disposables);
            }
        }
    }
}
