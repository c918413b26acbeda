/*
 * Turns an observable DynamicData change set of patient info view models into RecyclerView rows,
 * each with a label, a value and an optional action button. Each holder binds its widgets to its
 * view model's properties and command once, in its constructor, and keeps those bindings in its
 * own CompositeDisposable, which it releases when disposed. The adapter adds every holder it
 * creates to a second CompositeDisposable. ClearViews disposes those holders but leaves the
 * adapter able to track new ones, while Dispose releases them for good.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using ReactiveUI.AndroidX;
using System;
using System.Reactive.Disposables;

namespace Zentevik.CareTouch.Android
{
    public class PatientInfoListAdapter : ReactiveRecyclerViewAdapter<PatientInfoItemViewModel>
    {
        private class PatientInfoListViewHolder : ReactiveRecyclerViewViewHolder<PatientInfoItemViewModel>
        {
            #region Private Memebers
            private readonly global::Android.Widget.TextView _labelView;
            private readonly global::Android.Widget.TextView _valueView;
            private readonly global::Android.Widget.Button _actionButton;
            /// <summary>
            /// Owns every binding made in the constructor, so one Dispose call tears them all down.
            /// </summary>
            private readonly CompositeDisposable _disposables;
            #endregion Private Memebers

            #region Constructor
            public PatientInfoListViewHolder(View view) : base(view)
            {
                _disposables = new CompositeDisposable();

                _labelView = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.info_label);
                _valueView = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.info_value);
                _actionButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.info_action_button);

                // ReactiveUI bindings watch the holder's ViewModel property, so bindings made once
                // here follow whichever item the adapter later assigns to this recycled holder.
                this.OneWayBind(this.ViewModel, vm => vm.Label, (holder) => holder._labelView.Text, view.Context).DisposeWith(_disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Value, (holder) => holder._valueView.Text, view.Context).DisposeWith(_disposables);
                // The converter maps the flag to a visibility, e.g. false gives Gone, so a hidden
                // button takes no space in the row.
                this.OneWayBind(this.ViewModel,
                                vm => vm.IsButtonVisible,
                                holder => holder._actionButton.Visibility,
                                value => value ? ViewStates.Visible : ViewStates.Gone)
                    .DisposeWith(_disposables);
                this.OneWayBind(this.ViewModel, vm => vm.ButtonText, (holder) => holder._actionButton.Text, view.Context).DisposeWith(_disposables);
                // Ties the button's Click event, named as a string, to ButtonCommand, so a tap
                // runs the bound item's command.
                this.BindCommand(this.ViewModel, vm => vm.ButtonCommand, x => x._actionButton, nameof(global::Android.Widget.Button.Click)).DisposeWith(_disposables);
            }
            #endregion Constructor

            #region Overrides
            protected override void Dispose(bool disposing)
            {
                // Bindings are released only on an explicit dispose, not on a finalizer pass.
                if (disposing)
                {
                    _disposables.Dispose();
                }

                base.Dispose(disposing);
            }
            #endregion Overrides
        }

        /// <summary>
        /// Collects every holder this adapter creates, so their bindings can be released together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        #region Constructor
        public PatientInfoListAdapter(IObservable<IChangeSet<PatientInfoItemViewModel>> backingList) : base(backingList)
        {
        }
        #endregion Constructor

        #region Overrides
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _disposables.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Overrides

        #region Public Methods
        public void ClearViews()
        {
            // Clear disposes every holder collected so far and empties the set, yet the set stays
            // usable for holders created afterwards, unlike Dispose.
            _disposables.Clear();
        }
        #endregion

        #region ReactiveRecyclerViewAdapter Overrides
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.adapter_view_layout_patient_info_list_item, parent, false);
            var holder = new PatientInfoListViewHolder(view);
            // Registering the holder ties its lifetime to ClearViews and to the adapter's Dispose.
            _disposables.Add(holder);
            return holder;
        }
        #endregion ReactiveRecyclerViewAdapter Overrides
    }
}
