/*
 * Shows a RecyclerView of event filter entries, fed by an observable change set of item view
 * models. Each created holder is registered in the adapter's disposable set, so disposing the
 * adapter also disposes every holder and its bindings. Holders show the label, severity icon and
 * checked state, and a row tap toggles the check.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;
using CareEvent.EventCommunication.Model;
using DynamicData;
using ReactiveUI;
using ReactiveUI.AndroidX;

namespace Zentevik.CareTouch.Android
{
	public class EventFilterListAdapater : ReactiveRecyclerViewAdapter<EventFilterItemViewModel>
    {
		/// <summary>
		/// Collects each view holder made by OnCreateViewHolder so that they are released together
		/// with the adapter.
		/// </summary>
		private readonly CompositeDisposable _disposables = new ();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
				_disposables.Dispose();
			}

            base.Dispose(disposing);
        }

		public EventFilterListAdapater(IObservable<IChangeSet<EventFilterItemViewModel>?> backingList) : base(backingList)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The item view is inflated with attachToRoot false because RecyclerView attaches it
            // itself.
            var holder = new EventFilterListViewHolder(LayoutInflater.From(parent.Context)!.Inflate(Resource.Layout.event_filter_list_item_layout, parent, false)!);

            _disposables.Add(holder);
            return holder;
        }

        private class EventFilterListViewHolder : ReactiveRecyclerViewViewHolder<EventFilterItemViewModel>
        {
            private readonly CheckBox _selectedCheckBox;
			private readonly ImageView _severityImage;
            private readonly TextView _label;
			/// <summary>
			/// Owns the four subscriptions made in the constructor and releases them when the
			/// holder is disposed.
			/// </summary>
			private readonly CompositeDisposable _disposables;

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
					_disposables.Dispose();
				}

                base.Dispose(disposing);
            }

            public EventFilterListViewHolder(View view) : base(view)
            {
                _disposables = new ();

                _selectedCheckBox = view.FindViewById<CheckBox>(Resource.Id.cb_checkbox)!;
				_severityImage = view.FindViewById<ImageView>(Resource.Id.severity_image)!;
                _label = view.FindViewById<TextView>(Resource.Id.tv_label)!;

                // The bindings track the holder's ViewModel property, so they follow each item the
                // holder is rebound to.
                this.OneWayBind(ViewModel, vm => vm.Label, holder => holder._label.Text)
                    .DisposeWith(_disposables);
				// This binding is two-way: ticking the box writes IsChecked back to the item, and
				// IsChecked changes update the box.
				this.Bind(ViewModel, vm => vm.IsChecked, holder => holder._selectedCheckBox.Checked)
                    .DisposeWith(_disposables);

				// Maps the item's severity value to a drawable resource id through ResourceHelper
				// and shows that image.
				this.WhenAnyValue(view => view.ViewModel!.SeverityImage)
					.Subscribe(x =>
				{
					int ResId = ResourceHelper.GetSeverityImageResource(x);

					_severityImage.SetImageResource(ResId);
				}).DisposeWith(_disposables);

                // A tap on the row flips IsChecked, and the two-way binding above then updates the
                // checkbox.
                Selected.Subscribe(x => 
                {
                    ViewModel!.IsChecked = !ViewModel.IsChecked; 
                }).DisposeWith(_disposables);
            }
        }
    }
}
