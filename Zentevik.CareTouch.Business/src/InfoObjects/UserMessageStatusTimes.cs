namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// Sequence ids of the last messages a recipient has received and read.
    /// </summary>
    public class UserMessageStatusTimes
    {
        public long LastDeliveredSequenceId { get; set; }

        public long LastReadSequenceId { get; set; }
    }
}
