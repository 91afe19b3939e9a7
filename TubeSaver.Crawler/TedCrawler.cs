using HtmlAgilityPack;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// A talk page carries its native download list; a lesson page embeds a YouTube video, which
    /// goes to YouTubeCrawler.
    /// </summary>
    public class TedCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //https://www.ted.com/talks/ken_robinson_says_schools_kill_creativity
            //http://ed.ted.com/lessons/how-do-germs-spread-and-why-do-they-make-us-sick-yannay-khaikin-and-nicole-mika
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var html = doc.DocumentNode.InnerHtml;
            var downloads = ReadEmbeddedObject(html, @"""nativeDownloads""\s*:\s*\{");
            if (downloads == null)
            {
                var videoId = Regex.Match(html, @"youtube\.com/embed/([\w-]+)").Groups[1].Value;
                var url = string.Format("https://www.youtube.com/watch?v={0}", videoId);
                // Deciphered at once: the program hands enciphered addresses to the crawler of the
                // original site, and this one has no decipherer of its own.
                return new YouTubeCrawler().RetrieveVideoInfo(url, true);
            }

            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                        .Attributes["content"].Value);
            // The three sizes of the talk, each labelled with the band it is usually encoded in.
            foreach (var item in new[] { "low", "medium", "high" })
            {
                var address = downloads.Value<string>(item);
                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }

                var metadata = new DownloadMetadata
                {
                    VideoAddress = address,
                    Format = VideoFormat.MP4,
                    Quality = item == "low" ? VideoQuality.VR_240P : item == "medium" ? VideoQuality.VR_360P : VideoQuality.VR_480P
                };
                info.DownloadMetadatas.Add(metadata);
            }
            return info;
        }
    }
}
