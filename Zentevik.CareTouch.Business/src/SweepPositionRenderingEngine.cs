/*
 * Turns a stream of wave buffers from one physiological wave source into drawing snippets that
 * follow a shared sweep. Activate subscribes to the data manager's updates. The first update
 * carrying waves fills the queue, registers the engine with GlobalWaveSweepSync and publishes a
 * catch-up snippet, and later updates append one buffer each. Each UpdateSweepPostion call takes
 * the buffers the sweep advanced over, dequeuing fully drawn ones and leaving a partly drawn one
 * queued, converts that fraction to pixels and pushes the result through WaveSweepPositionUpdated.
 * Update handling, sweep updates, the RenderingDelay snapshot and Dispose all share state guarded
 * by one lock object.
 */
using Zentevik.iX.MobilePhysioData;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Linq;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using System.Collections.Generic;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
    public partial class SweepPositionRenderingEngine : IDisposable
    {
        #region Declaration
        
        /// <summary>
        /// Divisor applied to every pixel value of a snippet when the last attribute marks a slow
        /// wave, so it advances at a quarter of the normal speed.
        /// </summary>
        private const int SlowWaveRate = 4;
        private const float WaveSegmentWidth = 12.5f; // This value is in mm.
        private const float WaveSegmentWidthTablet = 25; // This value is in mm.
        private const float MmPerInch = 25.4f;

        /// <summary>
        /// Fixed at construction from the device's pixel density; converts sweep fractions into
        /// pixels.
        /// </summary>
        private readonly double _pixelsPerStandardWaveSegment;
        
        private bool _isActived = false; 
        private bool _isInitialDrawPerformed = false;
        /// <summary>
        /// Render time from the latest sweep update; copied into _timeWhenLastBufferFilled when a
        /// later buffer arrives.
        /// </summary>
        private double _globalRenderTime;
        private int _segmentLength;
        /// <summary>
        /// Fraction of the queue head already drawn by earlier snippets; while it is non-zero the
        /// head stays queued.
        /// </summary>
        private double _percentOfLastSegmentDrawn;
        /// <summary>
        /// Sample index inside the head buffer where the next snippet resumes, floor(_segmentLength
        /// × _percentOfLastSegmentDrawn).
        /// </summary>
        private UInt16 _startIndexForNextDrawSnippet;
        private double _timeWhenLastBufferFilled;
        /// <summary>
        /// Sweep position of the last snippet, taken before any slow-wave scaling.
        /// </summary>
        private double _lastSweepPosition;
        /// <summary>
        /// Attribute of the last drawn wave; a change from it sets _shouldRedrawOverlay.
        /// </summary>
        private MobileWaveAttribute _lastAttribute;

        /// <summary>
        /// Incoming wave buffers, created with a size of 120; the head may be partly drawn.
        /// </summary>
        private readonly Zentevik.Platform.FixedSizeQueue<MobileWave> _wavesBufferQueue = new Zentevik.Platform.FixedSizeQueue<MobileWave>(120);  
        private readonly GlobalWaveSweepSync _globalSweepSync;
        private readonly ISingleWavePhysioDataMgr _waveDataMgr;
        /// <summary>
        /// Latest enumeration per base physio id; copied into a snippet only when the overlay must
        /// be redrawn.
        /// </summary>
        private readonly Dictionary<uint, MobileEnumeration> _mobileEnumerationInfo = new Dictionary<uint, MobileEnumeration>();

        /// <summary>
        /// Starts true so the first snippet redraws the overlay; set again by changed enumerations
        /// or attributes and cleared after each snippet.
        /// </summary>
        private bool _shouldRedrawOverlay = true;
        private readonly Subject<WaveSnippetToRender> _waveSweepPositionUpdated = new Subject<WaveSnippetToRender>();

        private readonly CompositeDisposable _disposeables = new CompositeDisposable();
        private readonly object _lock = new object();
        #endregion Declaration

        #region Public Property
        public IObservable<WaveSnippetToRender> WaveSweepPositionUpdated => _waveSweepPositionUpdated.AsObservable();
        /// <summary>
        /// Buffers available = count − 1 + (1 − fraction of head drawn); e.g. 3 queued with 0.4 of
        /// the head drawn gives 2.6, and an empty queue gives 0.
        /// </summary>
        public WaveRenderingDelayInfo RenderingDelay
        {
            get
            {
                lock (_lock)
                {
                    return new WaveRenderingDelayInfo()
                    {
                        TimeWhenLastBufferFilled = _timeWhenLastBufferFilled,
                        PercentOfWaveSegementsAvailableToRender = this._wavesBufferQueue.Count == 0 ? 0 : this._wavesBufferQueue.Count - 1 + (1 - this._percentOfLastSegmentDrawn),
                        LastSweepPosition = _lastSweepPosition
                    };
                }
            }
        } 
        #endregion Public Property

        #region Overridable Methods

        /// <summary>
        /// Computes the next snippet and advances the queue; both callers hold _lock because it
        /// changes the queue and cursor fields. A zero argument means use the sweep's
        /// PercentSegmentToDraw, and if that is also zero there is no snippet. The requested
        /// fraction is added to the head's drawn fraction: with 0.4 drawn, 0.8 requested and 3
        /// buffers queued, the total 1.2 takes 2 buffers, the first dequeued and the second only
        /// peeked, leaving 0.2 of it drawn and the next start index at floor(0.2 × samples per
        /// segment).
        /// </summary>
        private WaveSnippetToRender GetDrawingSnippetDetails(WaveSweepIntervalDetails globalSweepPosition, double percentOfWaveSegmentsToDraw = 0)
        {
            var renderingStartStopIndexInfo = new WaveSnippetToRender();
            if (percentOfWaveSegmentsToDraw == 0)
            {
                if (globalSweepPosition.PercentSegmentToDraw == 0)
                {
                    return null;
                }
                else
                {
                    percentOfWaveSegmentsToDraw = globalSweepPosition.PercentSegmentToDraw;
                }
            }
            renderingStartStopIndexInfo.SegmentIndexToStartDrawing = this._startIndexForNextDrawSnippet;
            bool isLastWaveBufferPartiallyDrawn = false;
            int numberOfWavesToDequeue;
            double numberOfWaveBufferToBeDrawn = _percentOfLastSegmentDrawn + percentOfWaveSegmentsToDraw;
            // When the queue holds no more than the needed amount, every buffer is taken and the
            // cursor resets below, while PixelsToDraw still reflects the full requested fraction.
            if (this._wavesBufferQueue.Count <= numberOfWaveBufferToBeDrawn)
            {
                // partial draw for all wave buffers present in queue.
                numberOfWavesToDequeue = this._wavesBufferQueue.Count;
            }
            else
            {
                // Draw first few complete and last remaining partial.
                numberOfWavesToDequeue = (int)Math.Ceiling(numberOfWaveBufferToBeDrawn);
                // A whole total such as 0.5 + 0.5 = 1.0 means the last buffer is finished, so it
                // is dequeued rather than peeked.
                isLastWaveBufferPartiallyDrawn = (numberOfWaveBufferToBeDrawn % 1) != 0;
            }

            for (int index =0; index < numberOfWavesToDequeue; index++)
            {
                // Peeking keeps the partly drawn buffer at the head so the next snippet starts
                // inside it.
                if(index == (numberOfWavesToDequeue - 1) && isLastWaveBufferPartiallyDrawn)
                {
                    renderingStartStopIndexInfo.Waves.Enqueue(this._wavesBufferQueue.Peek());
                }
                else
                {
                    renderingStartStopIndexInfo.Waves.Enqueue(this._wavesBufferQueue.Dequeue());
                }                
            }
            var lastDrawnWave = renderingStartStopIndexInfo.Waves.LastOrDefault();
            if (lastDrawnWave != null)
            {
                var currentAttribute = lastDrawnWave.WaveAttributes.Last();
                this._shouldRedrawOverlay |= this._lastAttribute == null || !currentAttribute.IsEqual(_lastAttribute);
                this._lastAttribute = currentAttribute;
                // Samples per buffer come from the first segment of the last taken wave and drive
                // all index and per-sample pixel math.
                this._segmentLength = lastDrawnWave.WaveSegments[0].WaveSamples.Samples.Length;
            }

            // If no more buffers were taken than the total, none is left partly drawn; otherwise
            // the fractional part becomes the new cursor.
            if (renderingStartStopIndexInfo.Waves.Count <= numberOfWaveBufferToBeDrawn)
            {
                _percentOfLastSegmentDrawn = 0;
                _startIndexForNextDrawSnippet = 0;
            }
            else
            {
                _percentOfLastSegmentDrawn =
                    numberOfWaveBufferToBeDrawn % 1; // Keep track of how much of the last segment was drawn.
                _startIndexForNextDrawSnippet = (UInt16) Math.Floor(_segmentLength * _percentOfLastSegmentDrawn);
            }

            // For example, 78.7 px per segment over 125 samples gives about 0.63 px per sample,
            // and half a segment to draw gives about 39.4 px.
            renderingStartStopIndexInfo.PixelsPerSample = _pixelsPerStandardWaveSegment / _segmentLength;
            renderingStartStopIndexInfo.PixelsToDraw =_pixelsPerStandardWaveSegment * percentOfWaveSegmentsToDraw;
            renderingStartStopIndexInfo.LastAttribute = _lastAttribute;
            renderingStartStopIndexInfo.PixelsPerSegment = _pixelsPerStandardWaveSegment;
            renderingStartStopIndexInfo.ShouldRedrawOverlay = _shouldRedrawOverlay;
            renderingStartStopIndexInfo.SamplePerSegment = this._segmentLength;
            renderingStartStopIndexInfo.SegmentIndexToStopDrawing = _startIndexForNextDrawSnippet;
            // A zero global position falls back to the pixels drawn.
            renderingStartStopIndexInfo.GlobalSweepPosition = globalSweepPosition.GlobalSweepPosition == 0 ? renderingStartStopIndexInfo.PixelsToDraw : globalSweepPosition.GlobalSweepPosition;
            // Stored before slow-wave scaling, so RenderingDelay reports the unscaled position.
            _lastSweepPosition = renderingStartStopIndexInfo.GlobalSweepPosition;
            // Slow waves divide each pixel figure by SlowWaveRate while the sample indices stay
            // unchanged.
            if (_lastAttribute.IsSlowWave)
            {
                renderingStartStopIndexInfo.PixelsToDraw /= SlowWaveRate;                
                renderingStartStopIndexInfo.GlobalSweepPosition /= SlowWaveRate;
                renderingStartStopIndexInfo.PixelsPerSample /= SlowWaveRate;
                renderingStartStopIndexInfo.PixelsPerSegment /= SlowWaveRate;
            }   
            if (renderingStartStopIndexInfo.ShouldRedrawOverlay)
            {
                // A copy, so later enumeration updates do not alter a snippet already published.
                renderingStartStopIndexInfo.Enumerations = new Dictionary<uint, MobileEnumeration>(_mobileEnumerationInfo);
            }
            // Cleared here so each change redraws the overlay once.
            _shouldRedrawOverlay = false;
            _isInitialDrawPerformed = true;
            return renderingStartStopIndexInfo;
        }

        /// <summary>
        /// Builds the first snippet for an engine joining a running sweep. It draws only what
        /// exceeds the sync's PercentOfSegmentsRemainingToRender, so this engine's backlog then
        /// matches it: 3 buffers with 1.5 remaining draws 1.5, leaving 2 queued with half the head
        /// drawn, which RenderingDelay reports as 1.5. Returns null when the queue is empty or
        /// smaller than that backlog.
        /// </summary>
        private WaveSnippetToRender CreateInitialDrawSnippet(WaveSweepIntervalDetails globalSweepIntervalDetails)
        {
            double bufferCount = this._wavesBufferQueue.Count;
            double percentSegmentToDraw = globalSweepIntervalDetails.PercentSegmentToDraw;
            if (globalSweepIntervalDetails.GlobalSweepPosition == 0 && percentSegmentToDraw == 0 && bufferCount == 0)
            {
                return null;
            }
            if (bufferCount == 0 || bufferCount < globalSweepIntervalDetails.PercentOfSegmentsRemainingToRender)
            {
                return null;
            }
            // When the two are equal this is 0, and GetDrawingSnippetDetails then falls back to
            // the sweep's PercentSegmentToDraw.
            double percentOfWaveSegmentsToDraw = bufferCount - globalSweepIntervalDetails.PercentOfSegmentsRemainingToRender;
            return GetDrawingSnippetDetails(globalSweepIntervalDetails, percentOfWaveSegmentsToDraw);
        }

        /// <summary>
        /// The disposed check and the disposal of subscriptions happen under the lock.
        /// Unregistering from the sweep sync happens after the lock is released and only in the
        /// call that did the disposal, so repeated calls unregister once. The disposing flag is not
        /// consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            bool isDisposed;
            lock (this._lock)
            {
                isDisposed = this._disposeables.IsDisposed;
                if (!isDisposed)
                {
                    this._disposeables.Dispose();
                }
            }

            if (!isDisposed)
            {
                _globalSweepSync.RemoveRendereringEngine(this);
            }
        }

        #endregion Overridable Methods

        #region Public Methods
        /// <summary>
        /// Resolves the sweep sync and device helper through ComponentResolver.
        /// </summary>
        public SweepPositionRenderingEngine(ISingleWavePhysioDataMgr waveData)
            : this(waveData, ComponentResolver.Resolve<GlobalWaveSweepSync>(), ComponentResolver.ResolveInterface<IDeviceInfoHelper>())
        {

        }

        public SweepPositionRenderingEngine(ISingleWavePhysioDataMgr waveData, GlobalWaveSweepSync globalSweepSync, IDeviceInfoHelper deviceHelper)
        {
            _globalSweepSync = globalSweepSync;
            _waveDataMgr = waveData;
            // Screen pixels for one 12.5 mm segment, or 25 mm on a tablet, the same width the
            // global sweep uses. For example, 160 ppi gives 160 × 12.5 / 25.4 ≈ 78.7 px.
            _pixelsPerStandardWaveSegment = deviceHelper.GetPixelsPerInch() * (deviceHelper.IsLargeScreenDevice() ? WaveSegmentWidthTablet : WaveSegmentWidth) / MmPerInch;
        }

        /// <summary>
        /// Each call adds another subscription; all of them are disposed with the engine.
        /// </summary>
        public void Activate()
        {
            _waveDataMgr.PhysioDataAvailable.Subscribe(physioUpdate =>
            {
                try
                {
                    lock (this._lock)
                    {
                        // After disposal, updates carrying waves are dropped before any state is
                        // touched.
                        if (_disposeables.IsDisposed)
                        {
                            if (physioUpdate.AllManagedWaves.Count() > 0)
                            {
                                return;
                            }
                        }
                        foreach (var receivedEnum in physioUpdate.Enumerations)
                        {
                            MobileEnumeration currentEnum;
                            _mobileEnumerationInfo.TryGetValue(receivedEnum.BasePhysioId, out currentEnum);
                            // A missing id leaves currentEnum null, so a first-seen enumeration is
                            // stored and flags a redraw.
                            if (currentEnum != receivedEnum)
                            {
                                _shouldRedrawOverlay = true;
                                _mobileEnumerationInfo[receivedEnum.BasePhysioId] = receivedEnum;
                            }
                        }
                    
                        if (physioUpdate.AllManagedWaves.Count() > 0)
                        {
                            // The first update with waves seeds the queue with all of them and
                            // joins the global sweep; its catch-up snippet is published while the
                            // lock is still held.
                            if (!_isActived)
                            {
                                physioUpdate.AllManagedWaves.ForEach(wave => _wavesBufferQueue.Enqueue(wave));
                                var globalSweepIntervalDetails = this._globalSweepSync.ActivateRendereringEngine(this);
                                _isActived = true;
                                var globalSweepSnippet = CreateInitialDrawSnippet(globalSweepIntervalDetails);
                                if (globalSweepSnippet != null)
                                {
                                    _waveSweepPositionUpdated.OnNext(globalSweepSnippet);
                                }
                            }
                            else
                            {
                                // Later updates append only the last wave of the update and record
                                // the render time of that arrival, which RenderingDelay exposes.
                                _timeWhenLastBufferFilled = this._globalRenderTime;
                                _wavesBufferQueue.Enqueue(physioUpdate.AllManagedWaves.Last());
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Exceptions are logged to the server inside the callback, so the subscription
                    // keeps receiving updates.
                    LogMgr.Instance.LogToServer(ex.ToString());
                }
            }).DisposeWith(_disposeables);
        }

        /// <summary>
        /// Stores the tick's render time and builds catch-up snippets until one has been drawn,
        /// then regular snippets. The snippet is computed under the lock and published after it is
        /// released.
        /// </summary>
        public void UpdateSweepPostion(WaveSweepIntervalDetails globalSweepIntervalDetails)
        {
            WaveSnippetToRender snippetToDraw;
            lock (this._lock)
            {
                this._globalRenderTime = globalSweepIntervalDetails.GlobalRenderTime;
                if (!this._isInitialDrawPerformed)
                {
                    snippetToDraw = this.CreateInitialDrawSnippet(globalSweepIntervalDetails);
                }
                else
                {
                    snippetToDraw = this.GetDrawingSnippetDetails(globalSweepIntervalDetails);
                }
            }
            if (snippetToDraw != null)
            {
                this._waveSweepPositionUpdated.OnNext(snippetToDraw);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Public Methods
    }

    /// <summary>
    /// Snapshot returned by RenderingDelay; its values do not follow later engine changes.
    /// </summary>
    public class WaveRenderingDelayInfo
    {
        public double TimeWhenLastBufferFilled { get; set; }
        public double PercentOfWaveSegementsAvailableToRender { get; set; }
        public double LastSweepPosition { get; set; }
    }
}
