namespace TubeSaver.Models
{
    /// <summary>
    /// The settings row of the AppConfig table; IsStartWithWindows lives in the registry instead.
    /// </summary>
    public class AppConfig
    {
        public long Id { get; set; }

        public bool IsMonitorClipboard { get; set; }

        public bool IsAutoStartUnfinishedTasks { get; set; }

        public string VideoSaveFolder { get; set; }

        public int ParallelDownloadCount { get; set; }

        public bool IsStartWithWindows { get; set; }
    }
}
