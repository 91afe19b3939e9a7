/*
 * Resolves a page in stages. It reads a contentID from the page, fetches the matching embed page,
 * and uses the first source it recognises there. A YouTube id hands off to YouTubeCrawler, a url=
 * parameter gives one 1080P entry, and a Facebook embed hands off to FacebookCrawler. Otherwise a
 * "media" JSON array is mapped to at most one entry per height band. Deciphering is always
 * forwarded to a new YouTubeCrawler.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class BreakCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //2122418
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var html = doc.DocumentNode.InnerHtml;
            // All whitespace is removed so the contentID pattern, which contains no spaces,
            // matches however the page is formatted.
            html = Regex.Replace(html, @"\s", "");
            Regex regex = new Regex(@"(?<=contentID=')(.*?)(?=')");
            Match match = regex.Match(html);

            // Formatting the Match uses its ToString, which is the matched text, so a page without
            // a contentID builds an embed address with an empty id.
            var urlBuilder = string.Format("http://www.break.com/embed/{0}/", match);
            string htmlContent;
            using (var client = new WebClient())
            {
                htmlContent = client.DownloadString(urlBuilder);
            }
            // Whitespace is stripped and percent-encoding is decoded once, so the quoted-key
            // patterns below match the plain text.
            htmlContent = Uri.UnescapeDataString(
                Regex.Replace(htmlContent, @"\s", ""));
            regex = new Regex(@"(?<=""youtubeId"":"")(.*?)(?="",)");

            if (regex.IsMatch(htmlContent))
            {
                var videoId = regex.Match(htmlContent).Value;
                var url = string.Format("https://www.youtube.com/watch?v={0}", videoId);
                // Only the URL is passed, so YouTubeCrawler runs with its default decryptSignature
                // value.
                return new YouTubeCrawler().RetrieveVideoInfo(url);
            }
            else
            {

                VideoInfo info = new VideoInfo(originalAddress);
                // If the embed_video_title meta is missing, dereferencing the null node throws,
                // and the catch falls back to the title element. Both lookups read the original
                // page, not the embed page.
                try
                {
                    info.Name = doc.DocumentNode.SelectSingleNode("//meta[@name='embed_video_title']")
                                .Attributes["content"].Value;
                }
                catch
                {
                    info.Name = doc.DocumentNode.SelectSingleNode("//title")
                                .InnerText;
                }


                // The first url= value up to an ampersand is taken as a direct video address. It
                // is decoded again on top of the earlier decoding of the whole content.
                regex = new Regex(@"(?<=url=)(.*?)(?=&)");
                if (regex.IsMatch(htmlContent))
                {
                    var vUrl = Uri.UnescapeDataString(regex.Match(htmlContent).Value);
                    var metadata = new DownloadMetadata
                    {
                        VideoAddress = vUrl,
                        Format = GetVideoFormat(vUrl),
                        Quality = VideoQuality.VR_1080P
                    };
                    info.DownloadMetadatas.Add(metadata);
                    return info;
                }
                if (htmlContent.Contains("connect.facebook.net"))
                {
                    // The pattern expects literal backslashes around the quotes
                    // (data-href=\"...\"), as found in escaped script text. The captured path is
                    // appended to the Facebook host.
                    regex = new Regex(@"(?<=data-href=\\"")(.*?)(?=\\"")");
                    var result = regex.Match(htmlContent);
                    var u = string.Format("https://www.facebook.com{0}", result);
                    return new FacebookCrawler().RetrieveVideoInfo(u, false);
                }
                //http://www.break.com/embed/2122417
                //http://media1.break.com/dnet/media/us/BreakRoyalFlush_5_6_2015_67921.flv?videoURL=http://www.break.com/index/royal-flush-escape-via-car-fu-game-wtf.html
                regex = new Regex(@"(?<=""media"":)(.*?)(?=])");
                if (regex.IsMatch(htmlContent))
                {
                    var arr = JArray.Parse(regex.Match(htmlContent).Value + "]");
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var obj = arr[i];
                        // Height bands are mapped as follows: 200–299 → 240P, 300–399 → 360P,
                        // 400–499 → 480P, 500–799 → 720P, and 801–1080 → 1080P. Heights outside
                        // these bands, such as 150 or 1440, are skipped.
                        var height = obj["height"].Value<int>();
                        DownloadMetadata metadata = new DownloadMetadata();
                        if (height >= 200 && height < 300)
                        {
                            metadata.Quality = VideoQuality.VR_240P;
                        }
                        else if (height >= 300 && height < 400)
                        {
                            metadata.Quality = VideoQuality.VR_360P;
                        }
                        else if (height >= 400 && height < 500)
                        {
                            metadata.Quality = VideoQuality.VR_480P;
                        }
                        else if (height >= 500 && height < 800)
                        {
                            metadata.Quality = VideoQuality.VR_720P;
                        }
                        else if (height > 800 && height <= 1080)
                        {
                            metadata.Quality = VideoQuality.VR_1080P;
                        }
                        else
                        {
                            continue;
                        }
                        // Only the first entry per quality is kept. For example, with heights 360
                        // then 380, the 360 entry's uri is used.
                        if (!info.DownloadMetadatas.Any(d => d.Quality == metadata.Quality))
                        {
                            metadata.VideoAddress = obj["uri"].Value<string>();
                            metadata.Format = GetVideoFormat(metadata.VideoAddress);
                            info.DownloadMetadatas.Add(metadata);
                        }
                    }
                }
                return info;
            }

        }

        public BreakCrawler()
        {
        }

        public override string DeciphererDownloadUrl(DecryptObject decryptObject)
        {
            return new YouTubeCrawler().DeciphererDownloadUrl(decryptObject);
        }
    }
}
