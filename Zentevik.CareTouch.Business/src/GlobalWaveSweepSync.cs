/*
 * Keeps every registered SweepPositionRenderingEngine on one shared horizontal sweep position, in
 * pixels, using a single 35 ms timer. The first ActivateRendereringEngine call resets the clock,
 * the position and the pixel scale, then starts the timer. Removing the last engine stops the
 * timer. Each tick picks the engine with the most buffered data and turns its delay into a speed
 * factor between 0.9 and 1.1. It then moves the position and passes the result to a copy of the
 * engine list, outside the lock.
 */
using System.Diagnostics;
using System.Linq;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;
using System;
using System.Collections.Generic;

namespace Zentevik.CareTouch.Business
{
    public class GlobalWaveSweepSync : IComponentResolvable, IDisposable
    {
        #region Private Fields

        private const int RedrawInterval = 35; //35 ms interval gives 28 fps which doesn't come in sync with the vsync duration of the device.

        private readonly Stopwatch _stopwatch = new Stopwatch();
        private const float MmPerInch = 25.4f;

        //CareTouch should display 1s / 12.5mm (on handsets) and 1s / 25mm (on tablets) of data.
        private const float WaveSegmentWidthPhone = 12.5f; //mm 
        private const float WaveSegmentWidthTablet = 25;   //mm
        /// <summary>
        /// Pixels covering one second of data. It is set only when the first engine is activated.
        /// </summary>
        private double _standardPixelsPerWaveSegment;

        /// <summary>
        /// A measured delay of 900 ms keeps the standard rate of 1. Each ms away from it, up to 300
        /// ms, shifts the rate by 0.1/300.
        /// </summary>
        private const int PreferredWaveDelayInMilliseconds = 900;
        private const int RangeOfDeltaForDrawSpeed = 300;
        private const double MaxDeltaForDrawSpeed = 0.1;
        private const double StandardDrawSpeedRate = 1;

        private readonly List<SweepPositionRenderingEngine> _activeWaveRenderingEngines = new List<SweepPositionRenderingEngine>();
        private WaveSweepIntervalDetails _currentSweepIntervalDetails = new WaveSweepIntervalDetails();

        /// <summary>
        /// Reset to 0 when the first engine is activated. It may be seeded from the leading
        /// engine's last position on the next tick.
        /// </summary>
        private double _globalSweepPostion;
        private double _globalRenderTime;

        private readonly object _lock = new object();
        private readonly ManualTimer _timer;

        private readonly IDeviceInfoHelper _deviceHelper;

        /// <summary>
        /// Clamps the offset from 900 ms to ±300 ms. For example, 1050 ms gives 1 + 150/300 * 0.1 =
        /// 1.05, and 500 ms clamps to -300, giving 0.9.
        /// </summary>
        private static double GetCorrectDrawSpeedRate(double currentDrawingDelay)
        {
            double delayCorrectionbyOffset = currentDrawingDelay - PreferredWaveDelayInMilliseconds;
            if (delayCorrectionbyOffset < -RangeOfDeltaForDrawSpeed)
            {
                delayCorrectionbyOffset = -RangeOfDeltaForDrawSpeed;
            }
            else if (delayCorrectionbyOffset > RangeOfDeltaForDrawSpeed)
            {
                delayCorrectionbyOffset = RangeOfDeltaForDrawSpeed;
            }
            var correctDrawSpeedRate = StandardDrawSpeedRate + (delayCorrectionbyOffset / RangeOfDeltaForDrawSpeed * MaxDeltaForDrawSpeed);
            return correctDrawSpeedRate;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Each call measures the time since the previous one, because _globalRenderTime is
        /// overwritten. With 35 ms elapsed, a rate of 1.05 and 160.4 pixels per segment, the
        /// position moves 0.035 * 1.05 * 160.4 ≈ 5.9 pixels.
        /// </summary>
        private WaveSweepIntervalDetails CalculateNextRenderingInterval(WaveRenderingDelayInfo leadingDelay)
        {
            var waveInterval = new WaveSweepIntervalDetails();

            var currentTime = _stopwatch.Elapsed.TotalMilliseconds;
            var timeDeltaToDraw = currentTime - _globalRenderTime;
            _globalRenderTime = currentTime;

            var percentSegmentToDraw = timeDeltaToDraw / 1000;

            double timeSinceLastBufferFilled = 0;
            // A TimeWhenLastBufferFilled of 0 leaves this term at 0.
            if (leadingDelay.TimeWhenLastBufferFilled != 0)
            {
                timeSinceLastBufferFilled = 1000 - (_globalRenderTime - leadingDelay.TimeWhenLastBufferFilled);
            }

            double correctedDrawSpeed;
            if (leadingDelay.PercentOfWaveSegementsAvailableToRender == 0)
            {
                //This case is when the renderer added most recently is fully drawn.
                //use the drawing speed equivalent to the PreferredBufferDelay in this case.
                correctedDrawSpeed = 0.9;
            }
            else
            {
                // For example, 0.95 available and a fill 100 ms ago give 950 - (1000 - 100) = 50
                // ms. That clamps to the minimum rate of 0.9.
                correctedDrawSpeed = GetCorrectDrawSpeedRate(1000 * leadingDelay.PercentOfWaveSegementsAvailableToRender - timeSinceLastBufferFilled);
            }

            percentSegmentToDraw *= correctedDrawSpeed;

            var pixelDelta = percentSegmentToDraw * _standardPixelsPerWaveSegment;

            _globalSweepPostion += pixelDelta;

            waveInterval.GlobalSweepPosition = _globalSweepPostion;
            waveInterval.GlobalRenderTime = _globalRenderTime;
            waveInterval.PercentSegmentToDraw = percentSegmentToDraw;
            waveInterval.PercentOfSegmentsRemainingToRender = leadingDelay.PercentOfWaveSegementsAvailableToRender;

            return waveInterval;
        }

        #endregion

        #region Life Cycle 

        public GlobalWaveSweepSync() : this(ComponentResolver.ResolveInterface<IDeviceInfoHelper>())
        {
        }

        #region Public Methods
        public GlobalWaveSweepSync(IDeviceInfoHelper deviceHelper)
        {
            _timer = new ManualTimer((x, y) => OnDrawWavesTimer(x, y), RedrawInterval);
            _deviceHelper = deviceHelper;
        }
        /// <summary>
        /// Only the first engine added to an empty list re-reads the screen size and density,
        /// resets state and starts the timer. Later engines join the sweep already in progress.
        /// </summary>
        public WaveSweepIntervalDetails ActivateRendereringEngine(SweepPositionRenderingEngine renderingDataEngine)
        {
            lock (_lock)
            {
                if (_activeWaveRenderingEngines.Count == 0)
                {
                    var waveSegmentWidth = _deviceHelper.IsLargeScreenDevice() ? WaveSegmentWidthTablet : WaveSegmentWidthPhone;
                    // For example, 326 ppi * 12.5 mm / 25.4 gives about 160.4 pixels per
                    // one-second segment on a handset.
                    _standardPixelsPerWaveSegment = _deviceHelper.GetPixelsPerInch() * waveSegmentWidth / MmPerInch;
                    _currentSweepIntervalDetails = new WaveSweepIntervalDetails();
                    _globalSweepPostion = 0;
                    _globalRenderTime = 0;
                    _stopwatch.Restart();
                    _timer.Start();
                }
                _activeWaveRenderingEngines.Add(renderingDataEngine);

                var newDetails = new WaveSweepIntervalDetails();
                newDetails.GlobalRenderTime = _globalRenderTime;
                newDetails.GlobalSweepPosition = _globalSweepPostion;
                // The last tick's available fraction minus what that tick drew. A result of
                // exactly 0 becomes 0.9; for the first engine both values are 0, so this always
                // happens.
                newDetails.PercentOfSegmentsRemainingToRender = _currentSweepIntervalDetails.PercentOfSegmentsRemainingToRender -
                                                                _currentSweepIntervalDetails.PercentSegmentToDraw;
                if (newDetails.PercentOfSegmentsRemainingToRender == 0)
                {
                    newDetails.PercentOfSegmentsRemainingToRender = 0.9;
                }

                return newDetails;
            }
        }

        /// <summary>
        /// Stopping the timer when the list empties means the next activation takes the reset path.
        /// </summary>
        public void RemoveRendereringEngine(SweepPositionRenderingEngine renderingDataEngine)
        {
            lock (_lock)
            {
                _activeWaveRenderingEngines.Remove(renderingDataEngine);
                if (_activeWaveRenderingEngines.Count == 0)
                {
                    _timer.Stop();
                }
            }
        }

        #endregion
        #region Event Handler 

        /// <summary>
        /// The list is copied under the lock, and the engines are updated from that copy. Adding or
        /// removing engines during the updates therefore does not change the list being walked.
        /// </summary>
        private void OnDrawWavesTimer(object sender, EventArgs args)
        {
            var activeEngines = new List<SweepPositionRenderingEngine>();
            lock (_lock)
            {
                if (_activeWaveRenderingEngines.Count == 0)
                {
                    return;
                }

                var leadingRenderingInfo = _activeWaveRenderingEngines.Select(x => x.RenderingDelay).OrderByDescending(x => x.PercentOfWaveSegementsAvailableToRender)
                    .FirstOrDefault();
                activeEngines.AddRange(_activeWaveRenderingEngines);

                // After a reset the position is 0. It is taken from the leader's last position
                // when that is non-zero, so the sweep continues from there.
                if (_globalSweepPostion == 0 && leadingRenderingInfo.LastSweepPosition != 0)
                {
                    _globalSweepPostion = leadingRenderingInfo.LastSweepPosition;
                }
                _currentSweepIntervalDetails = CalculateNextRenderingInterval(leadingRenderingInfo);
            }
            
            activeEngines.ForEach(x => { x.UpdateSweepPostion(_currentSweepIntervalDetails); });

            lock (_lock)
            {
                // This check runs under the same lock that RemoveRendereringEngine and Dispose use
                // to stop the timer. A stop made during the updates is therefore not overridden
                // here.
                if (_timer.IsRunning)
                {
                    _timer.Rearm();
                }
            }
        }

        #endregion
        #endregion

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private bool _isDispose;

        /// <summary>
        /// Runs under the lock, so it waits for any tick that holds it. The flag makes later calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDispose)
            {
                if (disposing)
                {
                    // cleanup managed objects by calling their dispose() methods.
                    lock (_lock)
                    {
                        _timer.Stop();
                        _timer.Dispose();
                        _stopwatch.Stop();
                    }
                }

                _isDispose = true;
            }
        }
    }
}
