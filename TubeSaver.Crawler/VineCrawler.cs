using HtmlAgilityPack;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// Uses the page's mp4 stream meta tag as the single link, labelled 720p because no quality is
    /// given.
    /// </summary>
    public class VineCrawler : WebCrawler
    {
        /// <summary>
        /// Throws if the page lacks the og:title or the twitter:player:stream meta tag, because
        /// SelectSingleNode then returns null.
        /// </summary>
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //https://vine.co/v/iFJMqm3zdXg
            var web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            VideoInfo info = new VideoInfo(originalAddress)
            {
                Name = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                               .Attributes["content"].Value)
            };
            // Attribute values keep HTML entities such as &amp; inside the query, so the address
            // is de-entitized before use.
            var videoUrl = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//meta[@property='twitter:player:stream']")
                               .Attributes["content"].Value);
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
