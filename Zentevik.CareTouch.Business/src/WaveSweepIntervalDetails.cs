/*
 * Plain holder of four settable double values with no logic, defaults or range checks of its own.
 */
namespace Zentevik.CareTouch.Business
{
    public class WaveSweepIntervalDetails
    {
        public double GlobalRenderTime { get; set; }
        public double GlobalSweepPosition { get; set; }
        public double PercentSegmentToDraw { get; set; }
        public double PercentOfSegmentsRemainingToRender { get; set; }
    }
}
