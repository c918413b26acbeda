namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// A candidate sample of the peak pick with its place in time (from 1) and its deviation from
    /// the base comparison sample.
    /// </summary>
    public class OrderedWaveSampleIdentifier
    {
        public ushort CandidateWaveSample { get; set; }

        public bool PacedPulse { get; set; }

        public ushort OrderIdentifier { get; set; }

        public short Deviation { get; set; }

        public bool IsDeviationPositive { get; set; }
    }
}
