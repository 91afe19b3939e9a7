/*
 * Tries a chain of address and page patterns and returns at the first that applies. A "/yt-" id is
 * handed to YouTubeCrawler, and an "/an-" id becomes a fixed CDN MP4 address. Otherwise the page
 * is searched for a videoURL parameter, then a "flashvars" JSON object, then a flashVars param
 * holding mediaData with MP4 and highDefinitionMP4 entries. Deciphering is forwarded to
 * YouTubeCrawler.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class MetacafeCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //http://www.metacafe.com/watch/yt-qUOsqTajnKs/kid_hasnt_seen_a_snake_since_toddler_bites_off_chunk_of_python/
            //http://www.metacafe.com/watch/an-4311813/flesh_eating_spider/

            //http://www.metacafe.com/watch/11556489/agario_hack_2016_aniki_how_to_hack_agario_clicker_blob_hack_and_slither_tutorial_using_socks_proxy/

            #region

            Regex regex = new Regex(@"(?<=/yt-)(.*?)(?=/)");
            // The lazy capture takes the text between "/yt-" and the next slash, so
            // ".../watch/yt-abc/title/" yields "abc".
            Match match = regex.Match(originalAddress);
            if (match.Success)
            {
                var url = string.Format("https://www.youtube.com/watch?v={0}", match.Value);
                return new YouTubeCrawler().RetrieveVideoInfo(url);
            }
            #endregion
            // An "/an-" id is placed into the same CDN address pattern AnyclipCrawler uses. The
            // page is loaded here only for its title.
            regex = new Regex(@"(?<=/an-)(.*?)(?=/)");
            match = regex.Match(originalAddress);
            if (match.Success)
            {
                var videoUrl = string.Format("http://cdn1.anyclip.com/{0}.mp4", match.Value);
                HtmlWeb web = new HtmlWeb();
                var doc = web.Load(originalAddress);
                VideoInfo info1 = new VideoInfo(originalAddress)
                {
                    Name = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                                   .Attributes["content"].Value
                };

                var metadata1 = new DownloadMetadata
                {
                    VideoAddress = videoUrl,
                    Format = GetVideoFormat(videoUrl),
                    Quality = VideoQuality.VR_720P
                };
                info1.DownloadMetadatas.Add(metadata1);
                return info1;
            }

            HtmlWeb web1 = new HtmlWeb();
            var doc1 = web1.Load(originalAddress);
            // Whitespace is stripped only for the regex searches; the title and meta lookups still
            // use the parsed document.
            var html1 = Regex.Replace(doc1.DocumentNode.InnerHtml, @"\s", "");           
            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = doc1.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                        .Attributes["content"].Value;

            // The videoURL value is percent-encoded twice, so it is decoded twice. For example,
            // "%253A" becomes "%3A" and then ":".
            regex = new Regex(@"(?<=videoURL=)(.*?)(?=&)");
            match = regex.Match(html1);
            if (match.Success)
            {
                // A classification meta content containing "hd", in any case, selects 720P and
                // anything else 360P. A page without this meta throws.
                var qTag = doc1.DocumentNode.SelectSingleNode("//meta[@name='classification']").Attributes["content"].Value;
                var url = Uri.UnescapeDataString(Uri.UnescapeDataString(match.Value));
                var metadata = new DownloadMetadata
                {
                    VideoAddress = url,
                    Format = GetVideoFormat(url),
                    Quality = qTag.ToLower().Contains("hd") ? VideoQuality.VR_720P : VideoQuality.VR_360P
                };
                info.DownloadMetadatas.Add(metadata);
                return info;
            }

            // The capture after "flashvars": stops before the first "},", and the closing brace is
            // re-added so the text parses as one JSON object.
            regex = new Regex(@"(?<=""flashvars"":)(.*?)(?=},)");
            match = regex.Match(html1);
            if (match.Success)
            {
                var jSon = match.Value + "}";
                var result = JObject.Parse(jSon);
                var url = result["video_alt_url"].ToString();

                var metadata = new DownloadMetadata
                {
                    VideoAddress = url,
                    Format = VideoFormat.MP4,
                    Quality = VideoQuality.VR_720P
                };
                info.DownloadMetadatas.Add(metadata);
                return info;
            }

            // This point is reached only when the three earlier patterns all failed. The flashVars
            // param value is decoded once before searching, and a page without that param throws.
            var flashVars = Uri.UnescapeDataString(doc1.DocumentNode
                .SelectSingleNode("//param[@id='flashVars']").Attributes["value"].Value);

            // The non-capturing (?:}}) still belongs to the match, so match1.Value ends with "}}"
            // and parses as a JSON object starting right after "mediaData=".
            regex = new Regex(@"(?<=mediaData=)(.*?)(?:}})");
            var match1 = regex.Match(flashVars);
            var json1 = JObject.Parse(match1.Value);
            // A missing MP4 key or mediaURL throws inside the try and is swallowed. The same holds
            // for the HD block below, so the result can hold zero, one or two entries.
            try
            {

                var mp4 = Uri.UnescapeDataString(json1["MP4"].Value<string>("mediaURL"));
                var metadata = new DownloadMetadata
                {
                    VideoAddress = mp4,
                    Format = GetVideoFormat(mp4),
                    Quality = VideoQuality.VR_360P
                };
                info.DownloadMetadatas.Add(metadata);
            }
            catch { }
            try
            {
                var mp4Hd = Uri.UnescapeDataString(json1["highDefinitionMP4"].Value<string>("mediaURL"));
                var metadata = new DownloadMetadata
                {
                    VideoAddress = mp4Hd,
                    Format = GetVideoFormat(mp4Hd),
                    Quality = VideoQuality.VR_720P
                };
                info.DownloadMetadatas.Add(metadata);
            }
            catch { }
            return info;
        }

        public override string DeciphererDownloadUrl(DecryptObject decryptObject)
        {
            return new YouTubeCrawler().DeciphererDownloadUrl(decryptObject);
        }
    }
}
