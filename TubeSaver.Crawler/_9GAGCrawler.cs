/*
 * Parses the post JSON embedded in a page's app.PostView call. When its sourceUrl contains
 * "youtube", it returns YouTubeCrawler's result for that URL; any other post yields null.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class _9GAGCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);

            // The pattern captures from after "app.PostView({post:" up to ",posts", and has no
            // spaces, so it runs on whitespace-stripped HTML.
            Regex regex = new Regex(@"(?<=app\.PostView\({post:)(.*?)(?=,posts)");
            var html = Regex.Replace(doc.DocumentNode.InnerHtml, @"\s", "");
            Match match = regex.Match(html);
            // A page without the call gives an empty match, and parsing the empty string throws.
            var jObj = JObject.Parse(match.Value);
            var url = jObj["sourceUrl"].ToString();
            if (url.Contains("youtube"))
                return new YouTubeCrawler().RetrieveVideoInfo(url);
            return null;
        }

        /// <summary>
        /// Decipherment is delegated to YouTube because 9GAG posts may resolve to YouTube links.
        /// </summary>
        public override string DeciphererDownloadUrl(DecryptObject decryptObject)
        {
            return new YouTubeCrawler().DeciphererDownloadUrl(decryptObject);
        }
    }
}
