/*
 * Drives a RecyclerView list that mixes unit header rows and bed sector rows, and keeps one bed
 * data subscriber handle per bed sector item. SetManagedItems replaces the item list. It carries
 * over handles whose bed matches a new item, creates handles for the rest and disposes those left
 * over. OnBindViewHolder then gives each bed sector view the subscriber mapped to its item. Start
 * and Stop subscribe or unsubscribe all mapped handles, and the started flag makes handles created
 * in between subscribe at once. Every view holder created is tracked, so a list change can detach
 * its subscriber and ClearViews or Dispose can dispose it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;
using Android.Widget;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.CareTouch.Business.Resources.Resx;

namespace Zentevik.CareTouch.Android
{
    public class BedSectorListAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Stamped only onto the subscription info of handles that SetManagedItems creates new.
        /// </summary>
        private const MobileDataFormats _subscriptionDataType = MobileDataFormats.ProxyInfo;

        /// <summary>
        /// One handle per bed sector item in _items. OnBindViewHolder indexes this directly, so
        /// each bed sector item shown must have gone through SetManagedItems first.
        /// </summary>
        private readonly Dictionary<BedSectorItemViewModel, ISingleBedSubscriberHandle> _bedSectorToSubscriber = new Dictionary<BedSectorItemViewModel, ISingleBedSubscriberHandle>();
        /// <summary>
        /// Pool handed to every BedSectorView so their inner views can be recycled across rows;
        /// ClearViews empties it.
        /// </summary>
        private readonly RecyclerView.RecycledViewPool _numericsViewPool = new RecyclerView.RecycledViewPool();
        /// <summary>
        /// Every holder created by OnCreateViewHolder, kept so SetManagedItems can detach bed
        /// subscribers from them and ClearViews or Dispose can dispose them.
        /// </summary>
        private readonly List<GenericRecyclerViewHolder> _viewsDisposables = new List<GenericRecyclerViewHolder>();
        private List<IMyAssignmentsItemViewModel> _items = new List<IMyAssignmentsItemViewModel>();

        private readonly int _paddingTop;
        private readonly int _paddingHorizontal;
        private readonly Context _context;
        private readonly LayoutInflater _inflater;
        /// <summary>
        /// True between Start and Stop; SetManagedItems reads it to decide whether a new handle
        /// subscribes at once.
        /// </summary>
        private bool _isStarted;
        private bool _isDisposed;
        private readonly object _lock = new object();

        public const int BedSectorViewType = 0;
        public const int UnitSectionViewType = 1;

        /// <summary>
        /// The first call, under the lock and the _isDisposed guard, disposes the tracked holders,
        /// then every subscriber handle, and marks the adapter stopped. Later calls go straight to
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    ClearViews(true);
                    _bedSectorToSubscriber.Values.ForEach(x => x.Dispose());
                    _bedSectorToSubscriber.Clear();
                    _isStarted = false;
                    _isDisposed = true;
                }
            }

            base.Dispose(disposing);
        }

        public override int ItemCount
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Any item whose type is not BedSector is shown with the unit section layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return _items[position].ItemType == MyAssignmentListItemType.BedSector ? BedSectorViewType : UnitSectionViewType;
        }

        public BedSectorDisplayType ViewDisplayType
        {
            get;
            private set;
        }

        public BedSectorListAdapter(Context context, BedSectorDisplayType viewDisplayType)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService("layout_inflater");
            // Caps the shared pool at 100 recycled views of view type 0.
            _numericsViewPool.SetMaxRecycledViews(0, 100);
            ViewDisplayType = viewDisplayType;

            // Dimensions are converted to whole pixels once here, and OnBindViewHolder reuses them
            // for unit row padding.
            _paddingTop = (int)_context.Resources.GetDimension(Resource.Dimension.listitem_unit_padding_top);
            _paddingHorizontal = (int)_context.Resources.GetDimension(Resource.Dimension.listitem_unit_padding_horizontal);
        }

        public void SetViewDisplayType(BedSectorDisplayType viewType)
        {
            ViewDisplayType = viewType;
            // Rebinds every row so OnBindViewHolder copies the new display type into each bed
            // sector view model; holders created later get it from their constructor.
            NotifyItemRangeChanged(0, ItemCount);
        }

        public void Start()
        {
            _isStarted = true;
            // Only the handles mapped now are subscribed; handles added later by SetManagedItems
            // subscribe there because _isStarted is true.
            _bedSectorToSubscriber.Values.ForEach(x => x.Subscribe());
        }

        public void Stop()
        {
            _isStarted = false;
            _bedSectorToSubscriber.Values.ForEach(x => x.Unsubscribe());
        }

        #region ListView Helper

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            GenericRecyclerViewHolder viewHolder;
            // Bed sector rows are built in code with the current display type and the shared pool;
            // any other view type inflates the unit row layout.
            if (viewType == BedSectorViewType)
            {
                viewHolder = new GenericRecyclerViewHolder(new BedSectorView(_context, ViewDisplayType, _numericsViewPool)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                });
            }
            else
            {
                viewHolder = new GenericRecyclerViewHolder(_inflater.Inflate(Resource.Layout.my_assignments_list_item_unit, parent, false));
                // These child ids are registered here, and OnBindViewHolder fetches them by the
                // same ids.
                viewHolder.AddView(Resource.Id.LocationsListItemUnitInfoTextView);
                viewHolder.AddView(Resource.Id.LocationsListItemUnitTextView);
                viewHolder.AddView(Resource.Id.LocationsListItemRoleTextView);
                viewHolder.AddView(Resource.Id.LocationsListItemUnitDirectionImageButton);
            }
            // Both row kinds are tracked, though SetManagedItems only acts on the bed sector
            // holders.
            _viewsDisposables.Add(viewHolder);
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            GenericRecyclerViewHolder viewHolder = holder as GenericRecyclerViewHolder;
            var item = _items[position];
            if (item is BedSectorItemViewModel)
            {
                BedSectorItemViewModel bedSectorVM  = (BedSectorItemViewModel)item; 
                BedSectorView bedSectorView = viewHolder.MainView as BedSectorView;
                // Throws if SetManagedItems gave this item no handle. Binding passes the view the
                // subscriber mapped to this item, whatever item the recycled view showed before.
                SingleBedSubscriber bedSubscriber = _bedSectorToSubscriber[bedSectorVM].BedSubscriber;
                bedSectorView.ViewModel.DisplayType = ViewDisplayType;
                bedSectorView.ViewModel.Location = bedSectorVM.Location;
                bedSectorView.SetBedSubscriber(bedSubscriber);
            }
            else if (item is AssignedUnitItemViewModel)
            {
                AssignedUnitItemViewModel unitVM = (AssignedUnitItemViewModel)item;

                // The first row gets no top padding, while later unit headers get _paddingTop to
                // set them apart from the rows above.
                if (position == 0)
                {
                    viewHolder.MainView.SetPadding(_paddingHorizontal, 0, _paddingHorizontal, 0);
                }
                else
                {
                    viewHolder.MainView.SetPadding(_paddingHorizontal, _paddingTop, _paddingHorizontal, 0);
                }
                TextView unitInfoView = viewHolder.GetView<TextView>(Resource.Id.LocationsListItemUnitInfoTextView);
                unitInfoView.Text = unitVM.Institution;
                unitInfoView.SetIsVisible(unitVM.IsInstitutionNameVisible);
                viewHolder.GetView<TextView>(Resource.Id.LocationsListItemUnitTextView).Text = unitVM.UnitName;
                TextView roleTextView = viewHolder.GetView<TextView>(Resource.Id.LocationsListItemRoleTextView);
                // Roles are joined with three spaces, and the role line is hidden when the joined
                // text is empty.
                roleTextView.Text = StringHelper.Join("   ", unitVM.AssignedRoles);
                roleTextView.SetIsVisible(!string.IsNullOrEmpty(roleTextView.Text));

                // The handler captures this bind's unitVM. It opens the unit info screen only when
                // the context is a CareTouchMainActivity; with any other context a tap does
                // nothing.
                viewHolder.RotateEventHandler(Resource.Id.LocationsListItemUnitDirectionImageButton, (sender, args) =>
                {
                    var mainActivity = _context as CareTouchMainActivity;
                    if (mainActivity != null)
                        mainActivity.NavigationMgr.DisplayUnitInfoScreen(unitVM.UnitName, unitVM.Institution);
                });
            }
        }

        /// <summary>
        /// Example: old map {A→s1, B→s2} and new list [A2, C], where A2 is the same bed as A. s1
        /// takes A2's subscription info and is reused, C gets a fresh handle (subscribed now if
        /// started), and s2 is disposed at the end. Items that are not bed sectors get no handle.
        /// </summary>
        public void SetManagedItems(List<IMyAssignmentsItemViewModel> newLocations)
        {
            // Transfer old subscriptions with matching subscription info. It makes no sense to unsubscribe-and-resubscribe for these cases.
            OrderedDictionary<BedSectorItemViewModel, ISingleBedSubscriberHandle> bedSectorToSubscriberToDispose = new OrderedDictionary<BedSectorItemViewModel, ISingleBedSubscriberHandle>();
            // Old handles move into a working copy so matched ones can be taken out of it;
            // whatever remains after the loop is disposed.
            bedSectorToSubscriberToDispose.AddAll(_bedSectorToSubscriber);
            _bedSectorToSubscriber.Clear();
            foreach (IMyAssignmentsItemViewModel item in newLocations)
            {
                if (item is BedSectorItemViewModel)
                {
                    BedSectorItemViewModel bedSectorVM = (BedSectorItemViewModel)item;
                    ISingleBedSubscriberHandle bedSubscriber = null;
                    for (int i = 0; i < bedSectorToSubscriberToDispose.Count; ++i)
                    {
                        var match = bedSectorToSubscriberToDispose.ElementAt(i);
                        // Matching is by bed, not by item identity, and the first match wins.
                        // Removing the match stops a later item from claiming it again.
                        if (bedSectorVM.SubscriptionInfo.IsSameBed(match.Value.SubscriptionInfo))
                        {
                            bedSubscriber = match.Value;
                            bedSubscriber.BedSubscriber.UpdateBedSubscriptionInfo(bedSectorVM.SubscriptionInfo);
                            bedSectorToSubscriberToDispose.RemoveAt(i);
                            break;
                        }
                    }

                    if (bedSubscriber == null)
                    {
                        // If no match found, treat as new
                        bedSectorVM.SubscriptionInfo.DataFormat = _subscriptionDataType;
                        // Subscribe is called here only when the adapter is started; otherwise the
                        // next Start call subscribes this handle.
                        var sub = MobilityConnectionService.Instance.GetBedSubscriber(bedSectorVM.SubscriptionInfo);
                        if (_isStarted)
                        {
                            sub.Subscribe();
                        }
                        bedSubscriber = sub;
                    }

                    _bedSectorToSubscriber[bedSectorVM] = bedSubscriber;
                }
            }

            // Every tracked bed sector view is detached before the leftover handles are disposed,
            // so no view holds a disposed subscriber. The rebind after NotifyDataSetChanged
            // attaches the new ones.
            foreach(GenericRecyclerViewHolder holder in _viewsDisposables)
            {
                BedSectorView view = holder.MainView as BedSectorView;
                if(view != null)
                {
                    view.SetBedSubscriber(null);
                }
            }

            // Unsubscribe-and-Dispose any leftovers in the old data that weren't moved over
            bedSectorToSubscriberToDispose.Values.ForEach(x => x.Dispose());

            // The caller's list is stored by reference, so later changes the caller makes to it
            // show up in ItemCount and binding.
            _items = newLocations;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns a copy of the tracked holders taken before the list is cleared, so the caller
        /// gets them even when dispose is false. The numerics pool is emptied either way.
        /// </summary>
        public List<IDisposable> ClearViews(bool dispose)
        {
            List<IDisposable> returnValue = new List<IDisposable>(_viewsDisposables);
            if (dispose)
            {
                _viewsDisposables.ForEach(x => x.Dispose());
            }
            _viewsDisposables.Clear();
            _numericsViewPool.Clear();
            return returnValue;
        }

        #endregion
    }
}
