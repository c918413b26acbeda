/*
 * Binds a DynamicData change set of NumericItemViewModel items to a RecyclerView, and each row is
 * inflated from either a full-control layout or a simple layout depending on a constructor flag.
 * Every view holder pushes its item's numeric into an embedded SinglePhysioNumericView. In
 * full-control mode a holder also wires the remove button and row click to commands, toggles row
 * clickability, opens a controls popup on request, and restyles margins and backgrounds for
 * drag-drop mode. Each holder goes into the adapter's CompositeDisposable, so ClearViews or
 * Dispose tears down all holder subscriptions.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using Google.Android.Material.FloatingActionButton;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;
using ReactiveUI;
using ReactiveUI.AndroidX;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Android
{
    public class PhysioNumericListAdapter : ReactiveRecyclerViewAdapter<NumericItemViewModel>
    {
        private class SingleNumericViewHolder : ReactiveRecyclerViewViewHolder<NumericItemViewModel>
        {
            /// <summary>
            /// Holds every subscription made in the constructor; disposing it stops all reactions
            /// to view model changes for this row.
            /// </summary>
            private readonly CompositeDisposable _disposables = new CompositeDisposable();

            /// <summary>
            /// Margins are resolved to pixels once at construction, so later configuration changes
            /// do not update them.
            /// </summary>
            private readonly int _normalVerticalMargin;
            private readonly int _selectedMargin;
            /// <summary>
            /// Applied as the row's right margin, not its bottom margin, despite the lambda
            /// parameter name further down.
            /// </summary>
            private readonly int _lastItemMargin;
            private readonly SinglePhysioNumericView _singleNumericView;
            private readonly FrameLayout _frameLayout;
            private readonly View _removeButton;
            private readonly View _mainView;

            /// <summary>
            /// The IsDisposed guard makes a repeated Dispose skip child disposal while still
            /// calling the base; the null-conditional calls cover the simple layout, where the
            /// frame layout and remove button are never looked up.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (!_disposables.IsDisposed)
                {
                    if (disposing)
                    {
                        _disposables.Dispose();
                        _frameLayout?.Dispose();
                        _removeButton?.Dispose();
                    }
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Runtime-invoked constructor: it hands the base a fresh placeholder view from the
            /// application context and sets no fields, so only the disposable set exists on such an
            /// instance.
            /// </summary>
            public SingleNumericViewHolder(IntPtr handle, JniHandleOwnership transfer) : base(new View(Application.Context))
            {
            }

            public SingleNumericViewHolder(View mainView, bool isFullControlLayout) : base(mainView)
            {
                _mainView = mainView;
                _normalVerticalMargin = mainView.Resources.GetDimensionPixelSize(Resource.Dimension.too_small_margin);
                _selectedMargin = mainView.Resources.GetDimensionPixelSize(Resource.Dimension.too_small_margin);
                _lastItemMargin = mainView.Resources.GetDimensionPixelSize(Resource.Dimension.toolbar_height);
                _singleNumericView = mainView.FindViewById<SinglePhysioNumericView>(Resource.Id.single_numeric_view);

                // Null numerics are filtered out, so the numeric view keeps whatever it last
                // rendered until a non-null value arrives.
                this.WhenAnyValue(view => view.ViewModel.Numeric)
                    .Where(x => x != null)
                    .Subscribe(numeric => _singleNumericView.ViewModel.SetRenderedNumeric(numeric))
                    .DisposeWith(_disposables);

                if (isFullControlLayout)
                {
                    _removeButton = mainView.FindViewById<FloatingActionButton>(Resource.Id.remove_numeric);
                    _frameLayout = mainView.FindViewById<FrameLayout>(Resource.Id.physio_numeric_frame_layout);
                    this.BindCommand(ViewModel, vm => vm.RemoveNumericCommand, x => x._removeButton, nameof(_removeButton.Click))
                        .DisposeWith(_disposables);
                    // nameof(_removeButton.Click) only yields the string "Click", so this binds
                    // the main view's own Click event to the popup-controls command.
                    this.BindCommand(ViewModel, vm => vm.GetAvailablePopupControlsCommand, x => x._mainView, nameof(_removeButton.Click))
                        .DisposeWith(_disposables);
                    // When controls can be invoked, the row is clickable and gets the theme's
                    // selectable-item ripple background; otherwise resource id 0 clears the
                    // background entirely.
                    this.WhenAnyValue(view => view.ViewModel.CanInvokeControls)
                        .Subscribe(canInvoke =>
                        {
                            _mainView.Clickable = canInvoke;
                            if (canInvoke)
                            {
                                var outValue = new TypedValue();
                                _mainView.Context.Theme.ResolveAttribute(global::Android.Resource.Attribute.SelectableItemBackground, outValue, true);
                                _mainView.SetBackgroundResource(outValue.ResourceId);
                            }
                            else
                            {
                                _mainView.SetBackgroundResource(0);
                            }
                        })
                        .DisposeWith(_disposables);
                    // Every emission inflates a new controls layout and shows a new popup anchored
                    // below the row. Focusable lets it receive input, and the elevation of 4 dp is
                    // converted to pixels for the current density.
                    this.WhenAnyObservable(view => view.ViewModel.DisplayControls)
                        .Subscribe(args =>
                        {
                            var popupAppointmentView = global::Android.Views.LayoutInflater.From(mainView.Context)
                                .Inflate(Resource.Layout.view_physio_numeric_controls_layout, null);
                            var newPopupWindow = new NumericControlsPopupWindow(args, popupAppointmentView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                            {
                                AnimationStyle = Resource.Style.PhysioNumericControlsPopupWindow_PopupAnimation_AnimController,
                                Focusable = true,
                                Elevation = mainView.Context.GetPixelsFromDp(4)
                            };
                            newPopupWindow.ShowAsDropDown(mainView);
                        })
                        .DisposeWith(_disposables);

                    // Recomputes layout whenever any of the three flags changes; the selector
                    // returns Unit because only its side effects matter, and the empty Subscribe
                    // is what activates it.
                    this.WhenAnyValue(
                            view => view.ViewModel.IsDragDropMode,
                            view => view.ViewModel.IsSelected,
                            view => view.ViewModel.ShouldDisplayRightMargin,
                            (isDragDrop, isSelected, shouldDisplayBottomMargin) =>
                            {
                                // The cast assumes the parent supplies MarginLayoutParams.
                                // Example: ShouldDisplayRightMargin true and not selected gives a
                                // right margin of toolbar_height pixels, while selecting the same
                                // item resets all margins to zero.
                                var inputViewParams = (ViewGroup.MarginLayoutParams)mainView.LayoutParameters;
                                if (shouldDisplayBottomMargin && !isSelected)
                                {
                                    inputViewParams.SetMargins(0, 0, _lastItemMargin, 0);
                                }
                                else
                                {
                                    inputViewParams.SetMargins(0, 0, 0, 0);
                                }

                                var frameLayoutParams = (ViewGroup.MarginLayoutParams)_frameLayout.LayoutParameters;
                                // In drag-drop mode the frame gets an equal margin on all four
                                // sides and a background that marks selection; outside it, only
                                // top and bottom margins remain and the background becomes
                                // transparent.
                                if (isDragDrop)
                                {
                                    frameLayoutParams.SetMargins(_selectedMargin, _selectedMargin, _selectedMargin, _selectedMargin);

                                    if (isSelected)
                                    {
                                        _frameLayout.SetBackgroundResource(Resource.Drawable.physio_numeric_drag_drop_selected_numeric_background);
                                    }
                                    else
                                    {
                                        _frameLayout.SetBackgroundResource(Resource.Drawable.physio_numeric_drag_drop_not_selected_background);
                                    }
                                }
                                else
                                {
                                    frameLayoutParams.SetMargins(0, _normalVerticalMargin, 0, _normalVerticalMargin);
                                    _frameLayout.SetBackgroundColor(Color.Transparent);
                                }

                                // The remove button shows only in drag-drop mode.
                                _removeButton.SetIsVisible(isDragDrop);
                                return Unit.Default;
                            })
                        .Subscribe()
                        .DisposeWith(_disposables);
                }
            }
        }

        /// <summary>
        /// Collects every view holder the adapter creates, so they can be disposed together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly bool _isFullControlLayout;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _disposables.Dispose();
            }

            base.Dispose(disposing);
        }

        public PhysioNumericListAdapter(IObservable<IChangeSet<NumericItemViewModel>> backingList,
            bool isFullControlLayout) : base(backingList)
        {
            _isFullControlLayout = isFullControlLayout;
        }

        /// <summary>
        /// Clear disposes every registered holder but keeps the collection usable, so holders
        /// created afterwards are still tracked.
        /// </summary>
        public void ClearViews()
        {
            _disposables.Clear();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Selects the layout from the same flag that tells the holder whether to wire the
            // full-control bindings, so the looked-up view ids exist.
            var viewId = _isFullControlLayout ? Resource.Layout.view_physio_numeric_layout : Resource.Layout.view_physio_numeric_simple_layout;

            // attachToRoot is false because the RecyclerView attaches the item view itself; the
            // parent is still passed so layout parameters are generated.
            var view = LayoutInflater.From(parent.Context).Inflate(viewId, parent, false);

            var holder = new SingleNumericViewHolder(view, _isFullControlLayout);
            _disposables.Add(holder);
            return holder;
        }
    }
}
