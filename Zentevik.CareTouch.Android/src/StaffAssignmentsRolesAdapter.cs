using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using ReactiveUI;
using ReactiveUI.AndroidX;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Adapter for the roles of a unit or bed row: one check box per role, checked while the role
    /// is assigned. A tap assigns or unassigns the role, a long press assigns it everywhere in the
    /// unit. The backing list changes when the row is bound to another unit or bed.
    /// </summary>
    public class StaffAssignmentsRolesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View types of the assignment lists. The unit and bed values are those of
        /// <see cref="AssignmentItemViewType"/>, which the outer list uses as its view types.
        /// </summary>
        public enum AssignmentItemTypes
        {
            UnitAssignmentItem = (int)AssignmentItemViewType.Unit,
            BedAssignmentItem = (int)AssignmentItemViewType.Bed,
            RoleItem = 3
        }

        private readonly SerialDisposable _listSubscription = new SerialDisposable();
        private ReadOnlyObservableCollection<RoleItemViewModel> _roles;

        public override int ItemCount => _roles?.Count ?? 0;

        public void SetBackingList(IObservable<IChangeSet<RoleItemViewModel>> backingList)
        {
            _listSubscription.Disposable = backingList
                .Bind(out var roles)
                .Subscribe(_ => NotifyDataSetChanged());
            _roles = roles;
            NotifyDataSetChanged();
        }

        public override int GetItemViewType(int position)
        {
            return (int)AssignmentItemTypes.RoleItem;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context)
                                     .Inflate(Resource.Layout.ListItemStaffAssignmentRole, parent, false);
            return new RoleViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((RoleViewHolder)holder).ViewModel = _roles[position];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _listSubscription.Dispose();
            }

            base.Dispose(disposing);
        }

        private class RoleViewHolder : ReactiveRecyclerViewViewHolder<RoleItemViewModel>
        {
            private readonly CheckBox _roleCheckBox;
            private readonly CompositeDisposable _disposables = new CompositeDisposable();

            public RoleViewHolder(View view) : base(view)
            {
                _roleCheckBox = view.FindViewById<CheckBox>(Resource.Id.cb_checkbox);

                this.OneWayBind(ViewModel, vm => vm.RoleName, holder => holder._roleCheckBox.Text)
                    .DisposeWith(_disposables);
                this.OneWayBind(ViewModel, vm => vm.IsAssignedState, holder => holder._roleCheckBox.Checked)
                    .DisposeWith(_disposables);
                this.OneWayBind(ViewModel, vm => vm.IsEnabled, holder => holder._roleCheckBox.Enabled)
                    .DisposeWith(_disposables);
                this.BindCommand(ViewModel, vm => vm.AssignCommand, holder => holder._roleCheckBox, "Click")
                    .DisposeWith(_disposables);
                this.BindCommand(ViewModel, vm => vm.AssignAllCommand, holder => holder._roleCheckBox, "LongClick")
                    .DisposeWith(_disposables);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _disposables.Dispose();
                    _roleCheckBox.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
