/*
 * Loads a video page, pulls out an embedded JSON object keyed by quality labels, and emits one
 * download entry for each of five known labels that is present. Playlist addresses are first
 * rewritten to the single-video page named after "#video=". The page's og:title becomes the name.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class DailymotionCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //https://www.dailymotion.com/video/x3uwq8k
            //http://www.dailymotion.com/embed/video/x3uwq8k

            if (originalAddress.Contains("playlist"))
            {
                // Element [1] is the text after the first "#video=". An address containing
                // "playlist" but no such marker splits into one part, and this indexing throws.
                var id = originalAddress.Split(new string[] { "#video=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                //https://www.dailymotion.com/video/x3pb7hl
                originalAddress = "https://www.dailymotion.com/video/" + id;
            }
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var html = doc.DocumentNode.InnerHtml;
            var title = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                            .Attributes["content"].Value;

            // The pattern matches from {"auto": lazily to the first "]}", which must close the
            // quality map. Matches(...)[0] throws ArgumentOutOfRangeException when there is no
            // match.
            Regex regex = new Regex(@"\{""auto"":(.*?)\]\}");
            // Regex.Unescape turns backslash escapes such as \/ into plain characters.
            // UnescapeDataString then removes percent-encoding, leaving text JObject.Parse can
            // read.
            var match = Uri.UnescapeDataString(Regex.Unescape(regex.Matches(html.Trim())[0].Value.Trim()));
            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = title;
            var jObj = JObject.Parse(match);
            // Labels are tried from lowest to highest, so entries are added in ascending quality.
            // The "380" key is recorded as VR_360P.
            foreach (var item in new string[] { "240", "380", "480", "720", "1080" })
            {
                var qVal = jObj[item];
                if (qVal != null)
                {
                    DownloadMetadata metadata = new DownloadMetadata();
                    // Each quality value is an array, and the URL is read from its second element.
                    metadata.VideoAddress = qVal[1]["url"].ToString();
                    metadata.Format = GetVideoFormat(metadata.VideoAddress);
                    switch (item)
                    {
                        case "240":
                            metadata.Quality = VideoQuality.VR_240P;
                            break;
                        case "380":
                            metadata.Quality = VideoQuality.VR_360P;
                            break;
                        case "480":
                            metadata.Quality = VideoQuality.VR_480P;
                            break;
                        case "720":
                            metadata.Quality = VideoQuality.VR_720P;
                            break;
                        case "1080":
                            metadata.Quality = VideoQuality.VR_1080P;
                            break;
                    }
                    info.DownloadMetadatas.Add(metadata);
                }
            }
            return info;
        }
    }
}
