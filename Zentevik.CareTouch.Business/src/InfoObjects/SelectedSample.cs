namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// A wave sample picked for the down-converted output.
    /// </summary>
    public class SelectedSample
    {
        public ushort CandidateWaveSample { get; set; }

        public bool PacedPulse { get; set; }
    }
}
