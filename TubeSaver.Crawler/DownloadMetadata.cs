/*
 * Describes one downloadable stream: where to fetch it, its format and quality, and the optional
 * audio address, cookies, headers and decryption data for the downloader.
 */
using System.Collections.Generic;
using System.Net;

namespace TubeSaver.Crawler
{
    public class DownloadMetadata
    {
        /// <summary>
        /// Multi-threaded download is on unless a crawler clears it, as FC2VideoCrawler does.
        /// </summary>
        public DownloadMetadata()
        {
            IsUseMultiThreadDownload = true;
        }

        public string VideoAddress { get; set; }

        public VideoFormat Format { get; set; }

        public VideoQuality Quality { get; set; }

        public DecryptObject DecryptObject { get; set; }

        public string AudioAddress { get; set; }

        public bool IsUseMultiThreadDownload { get; set; }

        public CookieContainer CookieContainer { get; set; }

        public IEnumerable<KeyValuePair<string, string>> HttpHeaders { get; set; }
    }

}
