/*
 * Binds a reactive change-set of wave item view models to a RecyclerView, inflating the
 * single_wave layout for each holder. Each holder gives its view model's physio data manager to
 * the wave view, wires the remove button to the view model's remove command, and restyles margins,
 * border and button visibility when drag-drop mode, selection or the lower-margin flag changes.
 * The adapter keeps every holder it creates in one composite disposable, so disposing the adapter
 * or calling ClearViews disposes those holders and their subscriptions.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;
using ReactiveUI;
using ReactiveUI.AndroidX;
using SkiaSharp;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;

using DynamicData;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Адаптер для списка <see cref="SinglePhysioWaveItemViewModel"/>.
    /// </summary>
    public class PhysioWaveListAdapter : ReactiveRecyclerViewAdapter<SinglePhysioWaveItemViewModel>
    {
        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Holders are released only on an explicit Dispose, not when this runs from a
            // finalizer.
            if (disposing)
            {
                _disposables.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds each holder created by OnCreateViewHolder. Clear disposes and removes them but
        /// leaves the collection usable, whereas after Dispose any holder added later is disposed
        /// at once.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// <see cref="PhysioWaveListAdapter"/> ctor.
        /// </summary>
        /// <param name="backingList">Наблюдаемая последовательность с элементами <see cref="SinglePhysioWaveItemViewModel"/>.</param>
        public PhysioWaveListAdapter(IObservable<IChangeSet<SinglePhysioWaveItemViewModel>> backingList) : base(backingList)
        { }

        /// <summary>
        /// Очистить связанные <see cref="RecyclerView.ViewHolder"/>, предотвратив сборку мусора (для списка, находящегося в status bar).
        /// </summary>
        public void ClearViews() => _disposables.Clear();

        /// <summary>
        /// Создает <see cref="RecyclerView.ViewHolder"/>.
        /// </summary>
        /// <param name="parent">Родителя <see cref="ViewGroup"/>.</param>
        /// <param name="viewType">Тип вьюхи.</param>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The parent is passed so the inflated root gets layout params from it, which the
            // holder later casts to MarginLayoutParams. attachToRoot is false because the
            // RecyclerView attaches the view itself.
            var result = new SingleWaveViewHolder(LayoutInflater.From(parent.Context)
                                     .Inflate(Resource.Layout.single_wave, parent, false));
            // Registering the holder here ties the lifetime of its subscriptions to this adapter
            // rather than to recycling.
            _disposables.Add(result);
            return result;
        }

        /// <summary>
        /// <see cref="ReactiveRecyclerViewViewHolder{TViewModel}"/> for the wave items.
        /// </summary>
        private class SingleWaveViewHolder : ReactiveRecyclerViewViewHolder<SinglePhysioWaveItemViewModel>
        {
            /// <summary>
            /// Pixel sizes are read once from dimension resources and reused on every restyle.
            /// </summary>
            private readonly int selectedMargin;
            private readonly int lastItemMargin;
            private readonly SinglePhysioWaveView _singleWaveView;
            private readonly FrameLayout _frameLayout;
            private readonly View _removeButton;
            private readonly CompositeDisposable _disposables;

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // Skips releasing subscriptions that are already disposed, but the base dispose
                // still runs every time.
                if (!_disposables.IsDisposed)
                {
                    if (disposing)
                    {
                        _disposables.Dispose();
                    }
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// <see cref="SingleWaveViewHolder"/> ctor.
            /// </summary>
            /// <param name="mainView">
            /// The view.
            /// </param>
            public SingleWaveViewHolder(View mainView) : base(mainView)
            {
                selectedMargin = mainView.Resources.GetDimensionPixelSize(Resource.Dimension.standard_spacing);
                lastItemMargin = mainView.Resources.GetDimensionPixelSize(Resource.Dimension.standard_3x_spacing);
                _singleWaveView = mainView.FindViewById<SinglePhysioWaveView>(Resource.Id.singleWaveView);
                _removeButton = mainView.FindViewById<FloatingActionButton>(Resource.Id.remove_button);
                _frameLayout = mainView.FindViewById<FrameLayout>(Resource.Id.wave_layout);

                // Must exist before the bindings below, since each of them is attached to it.
                _disposables = new CompositeDisposable();

                // The null filter skips the time before a view model is assigned. After recycling,
                // each newly assigned view model points the wave view at that item's data manager.
                this
                    .WhenAnyValue(view => view.ViewModel)
                    .Where(x => x != null)
                    .Subscribe(viewModel => _singleWaveView.SetPhysioDataMgr(viewModel.PhysioDataManager))
                    .DisposeWith(_disposables);

                // The remove button's Click event runs the view model's RemovePhysioWaveCommand.
                this.BindCommand(ViewModel, vm => vm.RemovePhysioWaveCommand, x => x._removeButton, "Click")
                    .DisposeWith(_disposables);

                // Show or hide the action buttons and resize border
                this.WhenAnyValue(view => view.ViewModel!.IsDragDropMode, view => view.ViewModel!.IsSelected,
                        view => view.ViewModel!.ShouldDisplayLowerMargin,
                        (isDragDrop, isSelected, shouldDisplayBottomMargin) =>
                    {
                        // This cast depends on the margin-capable layout params produced by
                        // inflating with the parent.
                        var mainLayoutParams = (ViewGroup.MarginLayoutParams)mainView.LayoutParameters;
                        // Example: an unselected item with ShouldDisplayLowerMargin set gets
                        // lastItemMargin at the bottom; the same item gets 0 once it is selected.
                        if (shouldDisplayBottomMargin && !isSelected)
                        {
                            mainLayoutParams.SetMargins(0, 0, 0, lastItemMargin);
                        }
                        else
                        {
                            mainLayoutParams.SetMargins(0, 0, 0, 0);
                        }

                        var waveLayoutParams = (ViewGroup.MarginLayoutParams)_frameLayout.LayoutParameters;

                        // In drag-drop mode the wave is inset by selectedMargin on all four sides,
                        // so the border drawable shows around it.
                        if (isDragDrop)
                        {
                            waveLayoutParams.SetMargins(selectedMargin, selectedMargin, selectedMargin, selectedMargin);
                            if (isSelected)
                            {
                                // The view is selected
                                _frameLayout.SetBackgroundResource(Resource.Drawable.selected_wave_border);
                            }
                            else
                            {
                                // The view was unselected
                                _frameLayout.SetBackgroundResource(Resource.Drawable.unselected_wave_border);
                            }
                        }
                        else
                        {
                            // Outside drag-drop mode the inset and border are removed whatever the
                            // selection state.
                            waveLayoutParams.SetMargins(0, 0, 0, 0);
                            _frameLayout.SetBackgroundColor(Color.Transparent);
                        }

                        // The remove button follows drag-drop mode, with Gone passed as the state
                        // to use when the mode is off.
                        _removeButton.SetIsVisible(isDragDrop, ViewStates.Gone);

                        // The selector exists only for its side effects. It returns Unit so that
                        // the empty Subscribe activates the pipeline.
                        return Unit.Default;
                    }).Subscribe().DisposeWith(_disposables);

            }
        }
    }
}
