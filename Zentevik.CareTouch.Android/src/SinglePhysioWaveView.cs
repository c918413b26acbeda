/*
 * Draws one physiological wave on a TextureView by stacking two ARGB bitmaps, a waves layer and an
 * overlay layer, whose locked pixel memory is handed to the view model to draw into. Each
 * CanvasUpdated signal from the view model copies both bitmaps onto a cleared canvas. The bitmaps
 * are recreated when the surface texture becomes available or changes size and when the app
 * returns to the foreground. They are released when the surface is destroyed or the app moves to
 * the background. Creating, drawing and releasing all run under _lock so they never overlap.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using AndroidX.Lifecycle;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using Android.Views;
using System.Reactive.Concurrency;
using Zentevik.Platform.Android;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Zentevik.Platform;
using Java.Interop;
using System.Reactive;
using System.Reactive.Subjects;

namespace Zentevik.CareTouch.Android
{
    public class SinglePhysioWaveView : TextureView, TextureView.ISurfaceTextureListener, IViewFor<SinglePhyioWaveViewModel>, ILifecycleObserver
    {
        /// <summary>
        /// Stays null while no surface-sized buffers exist; OnCanvasUpdated checks it before
        /// drawing.
        /// </summary>
        Bitmap _wavesBitmap = null;
        Bitmap _overlayBitmap = null;
        readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Monitor locks are reentrant, so DisposeBitmaps and InitializeBitmaps can take this lock
        /// again while a caller already holds it.
        /// </summary>
        readonly object _lock = new object();

        public SinglePhysioWaveView(Context context) : base(context)
        {
            InitializeView();
        }

        public SinglePhysioWaveView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeView();
        }

        void InitializeView()
        {
            // Non-opaque so cleared, transparent areas show what lies behind the view.
            SetOpaque(false);
            SurfaceTextureListener = this;
            ViewModel = new SinglePhyioWaveViewModel();
            // The subscription lives until the view is disposed and is removed with _disposables.
            ViewModel.CanvasUpdated.Subscribe(OnCanvasUpdated)
                .DisposeWith(_disposables);
        }

        void InitializeBitmaps()
        {
            // Before layout the size is zero, for example 0 by 480, so no bitmaps are made and
            // _wavesBitmap stays null, which makes OnCanvasUpdated skip drawing.
            if (Width != 0 && Height != 0)
            {
                _wavesBitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
                _overlayBitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);

                lock (_lock)
                {
                    // LockCanvas can return null when the surface is not ready, so the clear is
                    // skipped then; otherwise it wipes any stale frame.
                    Canvas canvas = LockCanvas();
                    canvas?.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
                    UnlockCanvasAndPost(canvas);
                }

                // The view model receives raw pointers to both pixel buffers and draws into them
                // directly; they stay locked until DisposeBitmaps unlocks them.
                ViewModel.InitializeCanvas(Width, Height, _wavesBitmap.LockPixels(), _overlayBitmap.LockPixels());
            }
        }

        #region View override methods
        /// <summary>
        /// A disposed _disposables marks a finished teardown, so repeated calls skip it, and the
        /// base Dispose in finally runs even if teardown throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                lock (_lock)
                {
                    if (!_disposables.IsDisposed)
                    {
                        if (disposing)
                        {
                            //remove observer listening for application state change
                            ProcessLifecycleOwner.Get().Lifecycle.RemoveObserver(this);

                            _disposables.Dispose();

                            SurfaceTextureListener = null;
                            ViewModel.Dispose();

                            DisposeBitmaps();
                        }
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        void DisposeBitmaps()
        {
            lock (_lock)
            {
                // The view model lets go of the canvas first so it stops writing into pixel memory
                // before that memory is unlocked and recycled.
                ViewModel.DisposeCanvas();

                if (_wavesBitmap != null)
                {
                    _wavesBitmap.UnlockPixels();
                    _wavesBitmap.Recycle();
                    _wavesBitmap.Dispose();
                    _wavesBitmap = null;
                }
                if (_overlayBitmap != null)
                {
                    _overlayBitmap.UnlockPixels();
                    _overlayBitmap.Recycle();
                    _overlayBitmap.Dispose();
                    _overlayBitmap = null;
                }
            }
        }

        protected override void OnAttachedToWindow()
        {
            //add observer listening for application state change
            ProcessLifecycleOwner.Get().Lifecycle.AddObserver(this);
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            //remove observer listening for application state change
            ProcessLifecycleOwner.Get().Lifecycle.RemoveObserver(this);
        }

        /// <summary>
        /// Hands the wave data source to the view model.
        /// </summary>
        public void SetPhysioDataMgr(ISingleWavePhysioDataMgr physioDataMgr)
        {
            ViewModel.SetPhysioDataMgr(physioDataMgr);
        }

        /// <summary>
        /// Draws the waves layer first and the overlay on top, so overlay content always stays
        /// visible above the wave.
        /// </summary>
        void OnCanvasUpdated(bool wasOverlayUpdated)
        {
            lock (_lock)
            {
                if (_wavesBitmap != null)
                {
                    var canvas = LockCanvas();
                    if (canvas != null)
                    {
                        canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
                        canvas.DrawBitmap(_wavesBitmap, 0f, 0f, null);
                        canvas.DrawBitmap(_overlayBitmap, 0f, 0f, null);
                    }
                    UnlockCanvasAndPost(canvas);
                }
            }
        }

        #endregion

        #region Texture view surface listener implementation

        /// <summary>
        /// A fresh surface gets new bitmaps sized to the current view, after any previous pair is
        /// released.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            lock (_lock)
            {
                DisposeBitmaps();
                InitializeBitmaps();
            }
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        /// <summary>
        /// The bitmaps must match the new size because the view model draws into them using the
        /// dimensions passed at creation.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            lock (_lock)
            {
                DisposeBitmaps();
                InitializeBitmaps();
            }
        }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            lock (_lock)
            {
                DisposeBitmaps();
            }

            // Returning true tells the TextureView to release the surface texture itself after
            // this callback.
            return true;
        }

        #endregion

        #region IViewFor implementation
        public SinglePhyioWaveViewModel ViewModel { get; set; }

        /// <summary>
        /// The untyped property casts, so assigning any other view model type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SinglePhyioWaveViewModel)value;
        }

        #endregion

        #region Application state lifecycle callbacks
        //We don't use the normal android lifecycle events for fragments here since they are not called in a predictable order.
        //The process lifecycle events are used instead.

        [Lifecycle.Event.OnStart]
        [Export]
        public void OnAppInForeground()
        {
            //we have to dispose of the bitmaps here because when the view is not visible the system deletes the underlying surface
            //texture and if that happens while we hold the bitmaps that we created from the texture then we get a crash.
            lock (_lock)
            {
                DisposeBitmaps();
                InitializeBitmaps();
            }
        }

        /// <summary>
        /// Frees the bitmaps while the app is stopped; OnAppInForeground rebuilds them when it
        /// starts again.
        /// </summary>
        [Lifecycle.Event.OnStop]
        [Export]
        public void OnAppInBackground()
        {
            lock (_lock)
            {
                DisposeBitmaps();
            }
        }
        #endregion
    }

}
