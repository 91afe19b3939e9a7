using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// The page names the address of its player configuration, whose JSON holds the title and the
    /// progressive mp4 files with their quality labels.
    /// </summary>
    public class VimeoCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //https://vimeo.com/76979871
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            // e.g. <div class="player" data-config-url="https://player.vimeo.com/video/76979871/config?...">
            var configAddress = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//*[@data-config-url]")
                                .Attributes["data-config-url"].Value);
            var config = JObject.Parse(new WebClient().DownloadString(new Uri(new Uri(originalAddress), configAddress)));

            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = config["video"]["title"].ToString();
            foreach (var file in config["request"]["files"]["progressive"])
            {
                var metadata = new DownloadMetadata
                {
                    VideoAddress = file["url"].ToString(),
                    Format = VideoFormat.MP4,
                    Quality = GetVideoQuality(file["quality"].ToString())
                };
                info.DownloadMetadatas.Add(metadata);
            }
            return info;
        }
    }
}
