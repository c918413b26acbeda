/*
 * TextureView that shows drawings a SingleNumericViewModel renders into a bitmap owned by the
 * view. When the surface becomes available or changes size, the view allocates a bitmap of the
 * view's current size and hands the bitmap's locked pixel buffer to the view model through
 * InitializeCanvas. If the size is unchanged, it asks the view model to redraw instead. Each
 * CanvasUpdated event clears the texture and copies the bitmap onto it. One lock serializes bitmap
 * allocation, copying and disposal, and Dispose releases the canvas, the bitmap, the subscription
 * and the view model once.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using AndroidColor = Android.Graphics.Color;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// A view containing a single MDS numeric controls for a physio number.
    /// Useful for quick playing around with the number.
    /// </summary>
    public class SinglePhysioNumericView : TextureView, TextureView.ISurfaceTextureListener,
        IViewFor<SingleNumericViewModel>
    {
        #region Private Fields

        /// <summary>
        /// Guards _bitmap, _width and _height across surface callbacks, CanvasUpdated handling and
        /// Dispose.
        /// </summary>
        private readonly object _lock = new object();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// ARGB_8888 bitmap whose pixels stay locked while the view model draws into them. It is
        /// null before the first non-zero layout and after DisposeBitmaps.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// Size of the current bitmap. Both start at 0, so the first non-zero Width and Height
        /// always lead to an allocation.
        /// </summary>
        private int _width;
        private int _height;
        private bool _isDisposed;

        #endregion

        #region Constructors

        public SinglePhysioNumericView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeView();
        }
        #endregion

        #region Private Methods

        private void InitializeView()
        {
            // A non-opaque texture lets whatever lies behind the view show through the pixels that
            // OnCanvasUpdated clears to transparent.
            SetOpaque(false);
            SurfaceTextureListener = this;
            // The view model is created here rather than passed in. Its CanvasUpdated subscription
            // is disposed with _disposables.
            ViewModel = new SingleNumericViewModel();

            ViewModel.CanvasUpdated
                .Subscribe(OnCanvasUpdated)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Initializes the bitmaps.
        /// </summary>
        /// <returns></returns>
        private bool InitializeBitmaps()
        {
            // Reallocation happens when either dimension differs from the previous ones, so the
            // bitmap always has the view's size.
            if (Width != 0 && Height != 0 && (_width != Width || _height != Height))
            {
                // Example: at 200x100, then resized to 200x120, the height differs, so a new
                // 200x120 bitmap is created. A second callback at 200x120 leaves the bitmap as it
                // is and returns false.
                _width = Width;
                _height = Height;
                _bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);

                // LockPixels keeps the pixel memory in place and returns its address, which the
                // view model gets as its drawing target. The matching UnlockPixels is in
                // DisposeBitmaps.
                ViewModel.InitializeCanvas(Width, Height, _bitmap.LockPixels());
                return true;
            }

            // Returned when Width or Height is still 0 or the size is unchanged. Callers then
            // request a redraw instead.
            return false;
        }

        /// <summary>
        /// Disposes the bitmaps
        /// </summary>
        private void DisposeBitmaps()
        {
            // The view model's canvas is released before the pixels are unlocked and the bitmap
            // recycled, so it stops using that memory before it is freed.
            ViewModel.DisposeCanvas();

            if (_bitmap != null)
            {
                _bitmap.UnlockPixels();
                _bitmap.Recycle();
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        #endregion

        #region TextureView overrides

        protected override void Dispose(bool disposing)
        {
            try
            {
                lock (_lock)
                {
                    // _isDisposed turns repeated Dispose calls into no-ops for the cleanup. It is
                    // set only on the disposing path, while base.Dispose runs on every call from
                    // the finally block, even if cleanup throws.
                    if (!_isDisposed)
                    {
                        if (disposing)
                        {
                            DisposeBitmaps();
                            _disposables.Dispose();
                            SurfaceTextureListener = null;
                            ViewModel.Dispose();
                            _isDisposed = true;
                        }
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when the canvas has been updated with new drawings
        /// by the MDS framework.
        /// </summary>
        /// <param name="args"></param>
        private void OnCanvasUpdated(System.Reactive.EventPattern<EventArgs> args)
        {
            lock (_lock)
            {
                // Nothing is drawn until a bitmap exists. LockCanvas returns null while the
                // surface is unavailable, and the frame is then skipped.
                if (_bitmap != null)
                {
                    var canvas = LockCanvas();

                    if (canvas != null)
                    {
                        // The surface is cleared first so that transparent areas of the bitmap do
                        // not blend with the previous frame.
                        canvas.DrawColor(AndroidColor.Transparent, PorterDuff.Mode.Clear);
                        canvas.DrawBitmap(_bitmap, 0, 0, null);
                        UnlockCanvasAndPost(canvas);
                    }
                }
            }
        }

        #endregion

        #region TextureView.ISurfaceTextureListener implementation

        public void OnSurfaceTextureAvailable(global::Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            lock (_lock)
            {
                // Re-draw the model as needed
                if (!InitializeBitmaps())
                {
                    // A redraw is requested only when the existing bitmap was kept. When a new
                    // bitmap was just allocated, InitializeCanvas has already been handed the new
                    // buffer.
                    ViewModel.Redraw();
                }
            }
        }

        public void OnSurfaceTextureUpdated(global::Android.Graphics.SurfaceTexture surface)
        {
        }

        public void OnSurfaceTextureSizeChanged(global::Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            lock (_lock)
            {
                // Re-draw the model as needed
                if (!InitializeBitmaps())
                {
                    // Same handling as OnSurfaceTextureAvailable: a size change reallocates the
                    // bitmap, while an unchanged size only redraws.
                    ViewModel.Redraw();
                }
            }
        }

        public bool OnSurfaceTextureDestroyed(global::Android.Graphics.SurfaceTexture surface)
        {
            // Returning true lets the TextureView release the surface texture itself. The bitmap
            // is kept until Dispose.
            return true;
        }

        #endregion

        #region IViewFor implementation

        public SingleNumericViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws InvalidCastException for any value that is not a
            // SingleNumericViewModel.
            set => ViewModel = (SingleNumericViewModel)value;
        }

        #endregion
    }
}
