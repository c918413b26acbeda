/*
 * Lists the bed-sector display types as RecyclerView rows, each bound to one
 * BedSectorDisplayTypeItemViewModel from the change-set stream passed to the constructor. A row
 * holder shows the view model's Label, checks its radio button from IsSelected and picks an image
 * for its DisplayType; selecting the row runs ChangeDisplayCommand with that DisplayType. Holders
 * are collected by the adapter so they are disposed with it.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.AndroidX;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Android
{
    public class AssignmentsDisplaySettingsListAdapter : ReactiveRecyclerViewAdapter<BedSectorDisplayTypeItemViewModel>
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        class EventSortListViewHolder : ReactiveRecyclerViewViewHolder<BedSectorDisplayTypeItemViewModel>
        {
            private readonly global::Android.Widget.RadioButton _radioButton;
            private readonly global::Android.Widget.ImageView _imageView;
            private readonly global::Android.Widget.TextView _label;
            /// <summary>
            /// Holds the holder's bindings and subscriptions so one Dispose call ends them all.
            /// </summary>
            private readonly CompositeDisposable _disposables;

            public EventSortListViewHolder(View view) : base(view)
            {
                _disposables = new CompositeDisposable();

                _radioButton = view.FindViewById<global::Android.Widget.RadioButton>(Resource.Id.radioButton);
                _imageView = view.FindViewById<global::Android.Widget.ImageView>(Resource.Id.imageview);
                _label = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.typeLabel);

                // The row's Context is passed to the binding as a conversion hint when Label is
                // turned into text.
                this.OneWayBind(this.ViewModel, vm => vm.Label, holder => holder._label.Text, view.Context)
                    .DisposeWith(_disposables);

                this.OneWayBind(this.ViewModel, vm => vm.IsSelected, holder => holder._radioButton.Checked)
                    .DisposeWith(_disposables);

                // Runs once the adapter sets the view model and on each later DisplayType change;
                // when the layout lacks the imageview id, FindViewById gave null and the filter
                // stops the image call.
                this.WhenAnyValue(view => view.ViewModel.DisplayType)
                    .Where(x => _imageView != null)
                    .Subscribe(x =>
                    {
                        int resourceId = ResourceHelper.GetDisplayOptionImageResource(x);
                        _imageView.SetImageResource(resourceId);
                    })
                    .DisposeWith(_disposables);

                this.Selected
                    .Subscribe(x =>
                    {
                        // The command's observable does nothing until subscribed, so Subscribe is
                        // needed; the emitted position is unused and DisplayType is read from the
                        // view model bound at that moment.
                        this.ViewModel.ChangeDisplayCommand.Execute(this.ViewModel.DisplayType).Subscribe();
                    })
                    .DisposeWith(_disposables);
            }

            protected override void Dispose(bool disposing)
            {
                // Managed subscriptions are disposed only when Dispose is called explicitly, not
                // from the finalizer path.
                if (disposing)
                {
                    _disposables.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        public AssignmentsDisplaySettingsListAdapter(IObservable<IChangeSet<BedSectorDisplayTypeItemViewModel>> backingList) : base(backingList)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            EventSortListViewHolder viewHolder = new EventSortListViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.assignment_list_sort_row, parent, false));
            // Adding the holder ties its lifetime to the adapter: disposing the adapter disposes
            // this holder too.
            _disposables.Add(viewHolder);
            return viewHolder;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _disposables.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
