/*
 * RecyclerView adapter that lists numeric controls from a view model. Each new ControlsToDisplay
 * value replaces the list and refreshes every row. Rows show the control's label, are disabled
 * unless its state is OK, and run InvokeControlsCommand with that control when tapped. The
 * subscription and every created view holder go into one composite, which Dispose releases once
 * under the lock.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using Zentevik.CareTouch.Business;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform.Android;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Zentevik.CareTouch.Android
{
    public class NumericControlsListAdapter : RecyclerView.Adapter
    {
        private readonly NumericControlsViewModel _viewModel;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private List<MobileNumericControl> _numericControls = new List<MobileNumericControl>();
        private readonly object _lock = new object();
        private bool _isDisposed = false;

        // Meant to be called only by the UI thread
        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    _disposables.Dispose();
                    _isDisposed = true;
                }
            }
            base.Dispose(disposing);
        }

        public override int ItemCount => _numericControls.Count;

        public NumericControlsListAdapter(NumericControlsViewModel viewModel)
        {
            _viewModel = viewModel;
            // WhenAnyValue emits the current value on subscription, so the list is filled right
            // away and again on each later change.
            _viewModel
                .WhenAnyValue(x => x.ControlsToDisplay)
                .Subscribe(controls =>
                {
                    _numericControls = controls;
                    NotifyDataSetChanged();
                })
                .DisposeWith(_disposables);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var h = new GenericRecyclerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NumericControlsListItem, parent, false));
            h.AddView(Resource.Id.controlText);
            // Holders are added to the composite so they are disposed together with the adapter.
            _disposables.Add(h);
            return h;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is GenericRecyclerViewHolder h)
            {
                // Skips binding when the position is past the end of the current list, which may
                // have been replaced since the layout asked.
                if (position < _numericControls.Count)
                {
                    MobileNumericControl control = _numericControls[position];
                    var textView = h.GetView<TextView>(Resource.Id.controlText);
                    
                    textView.Text = control.Label;
                    // Rows whose control state is anything other than OK are shown disabled.
                    textView.Enabled = control.OpState == MobileNumericControlOpStates.OK;

                    h.RotateEventHandler(h.MainView.Id, (sender, args) =>
                    {
                        // Execute returns a cold observable, so the command runs only when
                        // Subscribe is called.
                        _viewModel.InvokeControlsCommand.Execute(control).Subscribe();
                    });
                }
            }
        }
    }
}
