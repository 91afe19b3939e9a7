namespace TubeSaver.Models
{
    public enum DownloadObjectType
    {
        Video,
        Audio,
    }

    public enum DeletionStatus
    {
        Normal,
        FlagToDeleted,
        Deleted,
    }

    public enum DownloadStatus
    {
        /// <summary>
        /// DownloadSegment goes from Pending to Downloading and ends as Completed, Paused or
        /// Failed.
        /// </summary>
        Pending,
        Waiting,
        Connecting,
        Downloading,
        Pausing,
        Paused,
        Completed,
        Failed,
    }
}
