using System;
using System.Collections.Generic;
using TubeSaver.Crawler;

namespace TubeSaver.Models
{
    /// <summary>
    /// One download task as the DownloadHistory table keeps it, with the progress of its segments.
    /// </summary>
    public class DownloadRecord
    {
        public DownloadRecord()
        {
            Segments = new List<SegmentInfo>();
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public string OriginalAddress { get; set; }

        public string VideoAddress { get; set; }

        public string AudioAddress { get; set; }

        public string VideoSavePath { get; set; }

        public string AudioSavePath { get; set; }

        public long TotalBytes { get; set; }

        public VideoFormat Format { get; set; }

        public VideoQuality Quality { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime? CompletedTime { get; set; }

        public long TotalDownloadTime { get; set; }

        /// <summary>
        /// Kept in memory only: after a restart an enciphered address has to be crawled again.
        /// </summary>
        public DecryptObject DecryptObject { get; set; }

        public List<SegmentInfo> Segments { get; set; }
    }
}
