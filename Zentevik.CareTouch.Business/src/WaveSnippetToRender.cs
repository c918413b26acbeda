using System;
using System.Collections.Generic;
using Zentevik.iX.MobilePhysioData;
namespace Zentevik.CareTouch.Business
{
    public class WaveSnippetToRender
    {
        public Queue<MobileWave> Waves { get; set; } = new Queue<MobileWave>();
        public Dictionary<UInt32, MobileEnumeration> Enumerations { get; set; } = new Dictionary<uint, MobileEnumeration>();

        public double GlobalSweepPosition { get; set; }
        public double PixelsToDraw { get; set; }
        /// <summary>
        /// This is pixels per segment, even though the trailing comment states the ratio the other
        /// way round.
        /// </summary>
        public double PixelsPerSegment { get; set; } //ratio between number of segments to draw and pixels to draw

        public double PixelsPerSample { get; set; } //ratio between number of samples to draw and pixels to draw
        public int SamplePerSegment { get; set; }

        /// <summary>
        /// The start and stop values are indices into the queued segments, bounding the part
        /// redrawn on this pass.
        /// </summary>
        public UInt16 SegmentIndexToStartDrawing { get; set; }
        public UInt16 SegmentIndexToStopDrawing { get; set; }

        public bool ShouldRedrawOverlay { get; set; }

        /// <summary>
        /// The attribute of the last wave in this snippet: its colour, scale and label.
        /// </summary>
        public MobileWaveAttribute LastAttribute { get; set; }
    }
}
