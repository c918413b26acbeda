/*
 * Wraps a SingleWaveRenderer for one waveform view and exposes its CanvasUpdated events as an
 * observable of bool. Callers hand the renderer a physio data manager and a canvas backed by their
 * own pixel pointers. Each renderer event is put on a LastWinsFunctionQueue whose action pushes
 * the event's IsSet value to subscribers.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public class SinglePhyioWaveViewModel : BaseViewModel
    {
        readonly Subject<bool> _canvasUpdatedSubject = new Subject<bool>();
        readonly SingleWaveRenderer _waveRenderer;
        readonly LastWinsFunctionQueue _functionProcessor = new LastWinsFunctionQueue();
        readonly CompositeDisposable _subscriberDisposables = new CompositeDisposable();

        protected override void Dispose(bool isCalledByUser)
        {
            // A disposed _subscriberDisposables marks cleanup as done, so a repeated Dispose
            // returns without touching the renderer or calling the base again.
            if (_subscriberDisposables.IsDisposed)
            {
                return;
            }

            if (isCalledByUser)
            {
                // The handler is detached before the renderer is disposed, so no event can enqueue
                // work after teardown begins.
                _waveRenderer.CanvasUpdated -= OnCanvasUpdated;
                _waveRenderer.Dispose();
                 _functionProcessor.Clear();
                _subscriberDisposables.Dispose();
            }

            base.Dispose(isCalledByUser);
        }

        public IObservable<bool> CanvasUpdated => _canvasUpdatedSubject.AsObservable();

        public SinglePhyioWaveViewModel() : this(new SingleWaveRenderer())
        {
        }

        public SinglePhyioWaveViewModel(SingleWaveRenderer waveRenderer)
        {
            _waveRenderer = waveRenderer;
            _waveRenderer.CanvasUpdated += OnCanvasUpdated;
        }

        public void SetPhysioDataMgr(ISingleWavePhysioDataMgr physioDataMgr)
        {
            _waveRenderer.SetPhysioDataMgr(physioDataMgr);
        }

        /// <summary>
        /// This function should be operated from UI thread.
        /// </summary>
        public void InitializeCanvas(int width, int height, IntPtr wavePixelsPtr, IntPtr overlayPixelsPtr)
        {
            _waveRenderer.InitializeCanvas(width, height, wavePixelsPtr, overlayPixelsPtr);
        }

        /// <summary>
        /// This function should be operated from UI thread.
        /// </summary>
        public void DisposeCanvas()
        {
            _waveRenderer.DisposeCanvas();
        }

        void OnCanvasUpdated(object sender, BoolEventArgs args)
        {
            _functionProcessor.Enqueue(() => { _canvasUpdatedSubject.OnNext(args.IsSet); });
        }
    }
}
