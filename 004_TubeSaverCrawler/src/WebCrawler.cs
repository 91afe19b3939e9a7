using System.IO;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// Base of the site crawlers: each one reads a page address into a VideoInfo.
    /// </summary>
    public abstract class WebCrawler : IWebCrawler
    {
        public abstract VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false);

        /// <summary>
        /// Crawls the page again with deciphered addresses and keeps only the streams of the given
        /// format and quality. Null when the page no longer offers that pair.
        /// </summary>
        public VideoInfo RetrieveSpecifyVideoInfo(string originalAddress, VideoFormat format, VideoQuality quality)
        {
            var info = RetrieveVideoInfo(originalAddress, true);
            if (info == null)
            {
                return null;
            }

            info.DownloadMetadatas.RemoveAll(dm => dm.Format != format || dm.Quality != quality);
            return info.DownloadMetadatas.Count == 0 ? null : info;
        }

        /// <summary>
        /// Most sites give ready addresses, so the address is returned as it is.
        /// </summary>
        public virtual string DeciphererDownloadUrl(DecryptObject decryptObject)
        {
            return decryptObject.DownloadUrl;
        }

        /// <summary>
        /// Reads the format from the file extension of the address, the query left out. An unknown
        /// extension counts as MP4.
        /// </summary>
        protected VideoFormat GetVideoFormat(string address)
        {
            switch (Path.GetExtension(address.Split('?')[0]).ToLowerInvariant())
            {
                case ".flv":
                    return VideoFormat.FLV;
                case ".webm":
                    return VideoFormat.WEBM;
                case ".m3u8":
                    return VideoFormat.M3U8FORMAT;
                default:
                    return VideoFormat.MP4;
            }
        }
    }
}
