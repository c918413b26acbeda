namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Physio ids with a meaning of their own on the numerics screen.
    /// </summary>
    public static class PhysioIds
    {
        /// <summary> The early warning score numerics NumericRendererViewModel places at EwsNumericPosition. </summary>
        private const uint EwsScoreId = 194954u;
        private const uint EwsSummaryId = 195057u;

        /// <summary>
        /// True for the early warning score ids, which are drawn as a score in a coloured circle.
        /// </summary>
        public static bool IsEwsId(this uint physioId)
        {
            return physioId == EwsScoreId || physioId == EwsSummaryId;
        }
    }
}
