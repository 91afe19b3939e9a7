using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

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
            // A crawler that hands the page on to another site gets the addresses still enciphered.
            DecipherDownloadMetadatas(info);
            return info.DownloadMetadatas.Count == 0 ? null : info;
        }

        /// <summary>
        /// Deciphers the video and audio address of every stream that still carries a DecryptObject
        /// through DeciphererDownloadUrl. DownloadUrl is set before each call because one
        /// DecryptObject serves both addresses.
        /// </summary>
        protected void DecipherDownloadMetadatas(VideoInfo info)
        {
            foreach (var metadata in info.DownloadMetadatas.Where(dm => dm.DecryptObject != null))
            {
                metadata.DecryptObject.DownloadUrl = metadata.VideoAddress;
                metadata.VideoAddress = DeciphererDownloadUrl(metadata.DecryptObject);
                if (!string.IsNullOrEmpty(metadata.AudioAddress))
                {
                    metadata.DecryptObject.DownloadUrl = metadata.AudioAddress;
                    metadata.AudioAddress = DeciphererDownloadUrl(metadata.DecryptObject);
                }
                metadata.DecryptObject = null;
            }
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

        /// <summary>
        /// Reads a height label such as "720p" into its quality band: below 300 is 240p, below 400
        /// 360p, below 500 480p, below 800 720p, and 1080p above.
        /// </summary>
        protected VideoQuality GetVideoQuality(string heightLabel)
        {
            var height = int.Parse(Regex.Match(heightLabel, @"\d+").Value);
            if (height < 300)
            {
                return VideoQuality.VR_240P;
            }
            if (height < 400)
            {
                return VideoQuality.VR_360P;
            }
            if (height < 500)
            {
                return VideoQuality.VR_480P;
            }
            return height < 800 ? VideoQuality.VR_720P : VideoQuality.VR_1080P;
        }

        /// <summary>
        /// Reads the JSON object of a page script from the brace that ends the first match of the
        /// pattern; the reader stops at the object's end, whatever script follows. Null when the
        /// pattern is not found.
        /// </summary>
        protected static JObject ReadEmbeddedObject(string html, string patternEndingInBrace)
        {
            var start = Regex.Match(html, patternEndingInBrace);
            if (!start.Success)
            {
                return null;
            }

            return JObject.Load(new JsonTextReader(new StringReader(html.Substring(start.Index + start.Length - 1))));
        }
    }
}
