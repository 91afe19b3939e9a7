/*
 * Builds one MP4 entry at 720P whose address is the page's og:video meta content, and whose name
 * is the og:title content.
 */
using HtmlAgilityPack;

namespace TubeSaver.Crawler
{
    public class InstagramCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            var web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            // The og:title lookup runs before the og:video check, so a page without og:title
            // throws even when it has a video.
            VideoInfo info = new VideoInfo(originalAddress)
            {
                Name = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                               .Attributes["content"].Value
            };
            // Pages without an og:video tag, such as image posts, return null.
            var videoNode = doc.DocumentNode.SelectSingleNode("//meta[@property='og:video']");
            if (videoNode == null)
            {
                return null;
            }
            var videoUrl = videoNode.Attributes["content"].Value;
            var metadata = new DownloadMetadata
            {
                VideoAddress = videoUrl,
                Format = VideoFormat.MP4,
                Quality = VideoQuality.VR_720P
            };
            info.DownloadMetadatas.Add(metadata);
            return info;
        }
    }
}
