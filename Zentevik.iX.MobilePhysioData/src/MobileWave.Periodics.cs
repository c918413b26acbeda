namespace Zentevik.iX.MobilePhysioData
{
    public partial class MobileWave
    {
        /// <summary>
        /// Indicates whether this wave holds periodic data: every wave segment is a run of periodic samples.
        /// </summary>
        /// <returns>true if the wave has at least one segment, false otherwise</returns>
        public bool ContainsPeriodics()
        {
            return WaveSegments.Count > 0;
        }
    }
}
