/*
 * Reads a page's mp4 source tags and emits at most one entry per quality: "HD" sources become 480P
 * and all others 360P. When the page has no such tags, it takes the first iframe embedding a
 * YouTube player and hands the extracted id to YouTubeCrawler. Deciphering is forwarded to
 * YouTubeCrawler as well.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class LiveLeakCrawler : WebCrawler
    {
        public LiveLeakCrawler()
        {

        }

        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //http://www.liveleak.com/view?i=b93_1439236234
            //http://div.liveleak.com/b93_1439236234

            //http://www.liveleak.com/view?i=c63_1439222152
            //http://www.liveleak.com/view?i=658_1439118960
            //http://www.liveleak.com/view?i=0f4_1439126932
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = doc.DocumentNode.SelectSingleNode("//title")
                                .InnerText;

            var nodes = doc.DocumentNode.SelectNodes("//source[@type='video/mp4']");
            if (nodes == null)
            {
                // If no iframe src contains the YouTube embed path, ifmSrc stays empty, so the
                // extracted id below is empty too.
                var ifms = doc.DocumentNode.SelectNodes("//iframe");
                string ifmSrc = string.Empty;
                // SelectNodes returns null there too when the page has no iframes at all.
                foreach (var ifm in ifms ?? Enumerable.Empty<HtmlNode>())
                {
                    // An iframe without a src attribute gives a null attribute, and reading .Value
                    // then throws.
                    var src = ifm.Attributes["src"].Value;
                    if (src.Contains("www.youtube.com/embed"))
                    {
                        ifmSrc = src;
                        break;
                    }
                }
                Regex regex = new Regex(@"(?<=//www.youtube.com/embed/)(.*?)((?=\?)|(?=""))");
                var videoId = regex.Match(ifmSrc).Value;
                var url = string.Format("https://www.youtube.com/watch?v={0}", videoId);
                return new YouTubeCrawler().RetrieveVideoInfo(url);
            }

            foreach (var item in nodes)
            {
                var url = item.Attributes["src"].Value;
                var res = item.Attributes["res"].Value;
                var q = res == "HD" ? VideoQuality.VR_480P : VideoQuality.VR_360P;
                // The first source seen for each quality wins. If two sources are marked "HD",
                // only the first is added.
                if (!info.DownloadMetadatas.Any(qq => qq.Quality == q))
                {
                    var metadata = new DownloadMetadata
                    {
                        Format = VideoFormat.MP4,
                        VideoAddress = url,
                        Quality = q
                    };
                    info.DownloadMetadatas.Add(metadata);
                }
            }
            return info;
        }

        public override string DeciphererDownloadUrl(DecryptObject decryptObject)
        {
            return new YouTubeCrawler().DeciphererDownloadUrl(decryptObject);
        }
    }
}
