/*
 * Builds one MP4 download entry for a page: the og:title meta tag becomes the name, and a clip id
 * pulled from the raw HTML with a regex is formatted into a fixed CDN address. Quality is always
 * recorded as 720P.
 */
using HtmlAgilityPack;
using System;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class AnyclipCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var html = doc.DocumentNode.InnerHtml;
            VideoInfo info = new VideoInfo(originalAddress)
            {
                Name = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                               .Attributes["content"].Value
            };
            // The lookarounds capture the shortest text after the first "clipid=" up to the next
            // ampersand. If nothing matches, match.Value is empty and the address is built from an
            // empty id.
            Regex regex = new Regex(@"(?<=clipid=)(.*?)(?=&)");

            // Finds matches in input String.
            Match match = regex.Match(html);
            string videoUrl = string.Format("http://cdn1.anyclip.com/{0}.mp4", match.Value);
            var metadata  = new DownloadMetadata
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
