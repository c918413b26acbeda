namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// What the down conversion of one wave chunk hands to the next chunk of the same wave.
    /// </summary>
    public class WaveFrequencyConversionResult
    {
        public ushort BaseComparableOutputSample { get; set; }

        public SelectedSample PreviouslyAcceptedSample { get; set; } = new SelectedSample();

        public bool IsFirstSampleAnalyzed { get; set; }
    }
}
