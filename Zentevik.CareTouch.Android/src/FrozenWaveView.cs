using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Zentevik.CareTouch.Business;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Shows a frozen strip of a bed's waves: the wave renderer page draws the waves written for it
    /// by <see cref="FrozenWaveHelper"/>. A double tap on it asks to go back to the live waves.
    /// </summary>
    public class FrozenWaveView : WebView
    {
        /// <summary>
        /// The rate, in samples per second, FrozenWaveHelper brings the samples down to.
        /// </summary>
        private const float DownSampledFrequency = 16f;
        private const float StrokeWidthDp = 1.5f;
        private const float FontSizeSp = 12f;

        private readonly GestureDetector _gestureDetector;
        private List<MobileWave[]> _frozenWaves;

        public FrozenWaveView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _gestureDetector = new GestureDetector(context, new GestureDetector.SimpleOnGestureListener());
            _gestureDetector.DoubleTap += OnDoubleTap;
        }

        public event EventHandler DoubleTapped;

        /// <summary>
        /// Draws the waves: one array of wave data per wave, the waves one under the other.
        /// </summary>
        public void RenderFrozenWaves(List<MobileWave[]> frozenWaves)
        {
            _frozenWaves = frozenWaves;

            var displayMetrics = Resources.DisplayMetrics;
            int waveCount = Math.Max(1, frozenWaves.Count);
            int segmentCount = frozenWaves.Count == 0 ? 0 : frozenWaves.Max(x => x.Length);
            bool isTablet = ComponentResolver.ResolveInterface<IDeviceInfoHelper>().IsLargeScreenDevice();

            FrozenWaveHelper.CreateDeviceInfo(isTablet, Width, Height / waveCount, displayMetrics.Density, segmentCount,
                DownSampledFrequency, StrokeWidthDp * displayMetrics.Density, FontSizeSp * displayMetrics.ScaledDensity);
            FrozenWaveHelper.GenerateFrozenWaveFiles(frozenWaves, true);
            LoadUrl("file://" + FrozenWaveHelper.WaveRendererHtmlPath);
        }

        /// <summary>
        /// Draws the shown waves again, for the view's current size.
        /// </summary>
        public void Refresh()
        {
            if (_frozenWaves != null)
            {
                RenderFrozenWaves(_frozenWaves);
            }
        }

        /// <summary>
        /// Forgets the shown waves; with the disk files, the files written for the page go too.
        /// </summary>
        public override void ClearCache(bool includeDiskFiles)
        {
            _frozenWaves = null;
            if (includeDiskFiles)
            {
                FrozenWaveHelper.DeleteFrozenWaveFiles();
            }

            base.ClearCache(includeDiskFiles);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return _gestureDetector.OnTouchEvent(e) || base.OnTouchEvent(e);
        }

        private void OnDoubleTap(object sender, GestureDetector.DoubleTapEventArgs args)
        {
            DoubleTapped?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _gestureDetector.DoubleTap -= OnDoubleTap;
                _gestureDetector.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
