using System.Collections.Generic;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// A crawled video: its name and one DownloadMetadata per stream the site offers.
    /// </summary>
    public class VideoInfo
    {
        public VideoInfo(string originalAddress)
        {
            OriginalAddress = originalAddress;
            DownloadMetadatas = new List<DownloadMetadata>();
        }

        public string OriginalAddress { get; private set; }

        public string Name { get; set; }

        public List<DownloadMetadata> DownloadMetadatas { get; private set; }
    }
}
