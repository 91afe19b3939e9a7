using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// The tweet page names its video player page, whose data-config JSON gives the video address.
    /// </summary>
    public class TwitterCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //https://twitter.com/NASA/status/766620640133849088
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//title").InnerText).Trim();

            // e.g. https://twitter.com/i/videos/tweet/766620640133849088
            var playerAddress = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//meta[@property='og:video:url']")
                                .Attributes["content"].Value);
            var player = web.Load(new Uri(new Uri(originalAddress), playerAddress).ToString());
            var config = JObject.Parse(HtmlEntity.DeEntitize(player.DocumentNode.SelectSingleNode("//*[@data-config]")
                                .Attributes["data-config"].Value));
            var videoUrl = config["video_url"].ToString();

            // A playlist is the whole stream; an mp4 is assumed to be 720p because no height is given.
            var format = GetVideoFormat(videoUrl);
            var metadata = new DownloadMetadata
            {
                VideoAddress = videoUrl,
                Format = format,
                Quality = format == VideoFormat.M3U8FORMAT ? VideoQuality.SOURCE : VideoQuality.VR_720P
            };
            info.DownloadMetadatas.Add(metadata);
            return info;
        }
    }
}
