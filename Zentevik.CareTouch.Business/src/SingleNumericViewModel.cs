/*
 * Connects a view to a NumericRenderer. The view hands over its size and a pixel buffer through
 * InitializeCanvas, sets the value to draw, asks for a redraw, and listens to CanvasUpdated, which
 * relays the renderer's own event. Disposal releases the renderer's surfaces first and then the
 * renderer itself.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace Zentevik.CareTouch.Business
{
    public class SingleNumericViewModel : ReactiveObject, IDisposable
    {
        private readonly NumericRenderer _numericRenderer;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        protected virtual void Dispose(bool disposing)
        {
            // Because _disposables is marked disposed after the first pass, repeated Dispose calls
            // do nothing.
            if (_disposables.IsDisposed) 
                return;
            
            if (disposing)
            {
                DisposeCanvas();
                _numericRenderer.Dispose();
                _disposables.Dispose();
            }
        }

        public SingleNumericViewModel() : this(new NumericRenderer())
        {
        }

        public SingleNumericViewModel(NumericRenderer numericRenderer)
        {
            _numericRenderer = numericRenderer;

            // The handler is attached to the renderer only while something is subscribed, and it
            // is detached when that subscription is disposed.
            CanvasUpdated = Observable.FromEventPattern<EventArgs>
                               (h => _numericRenderer.CanvasUpdated += h, h => _numericRenderer.CanvasUpdated -= h);
        }

        public IObservable<EventPattern<EventArgs>> CanvasUpdated { get; private set; }

        public void SetRenderedNumeric(object numeric)
        {
            _numericRenderer.SetDrawableNumeric(numeric);
        }

        public void InitializeCanvas(int width, int height, IntPtr numericViewPixels)
        {
            // The pixel pointer is a native buffer passed straight to the renderer along with its
            // dimensions.
            _numericRenderer.Initialize(width, height, numericViewPixels);
        }

        public void Redraw()
        {
            _numericRenderer.Redraw();
        }

        public void DisposeCanvas()
        {
            _numericRenderer.DisposeSurfaces();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
