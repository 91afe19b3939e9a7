namespace TubeSaver.Models
{
    /// <summary>
    /// The stored progress of one segment of a task's video or audio file.
    /// </summary>
    public class SegmentInfo
    {
        public long HistoryId { get; set; }

        public long SegmentId { get; set; }

        public long BytesTransferred { get; set; }

        public DownloadObjectType Type { get; set; }
    }
}
