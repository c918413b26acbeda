namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Wave channels, as MobileWaveAttribute.Channel carries them. The ECG is channel 0, the wave
    /// the rhythm and ectopic enumerations belong to.
    /// </summary>
    public enum ECGWaveforms : uint
    {
        ECG = 0
    }
}
