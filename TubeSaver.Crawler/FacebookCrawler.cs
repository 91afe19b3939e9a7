/*
 * Reads a video page, strips whitespace from its HTML and parses the first object of its videoData
 * array. It then emits an entry for each non-empty hd_src and sd_src, mapped to 720P and 480P
 * respectively. A page without a videoData block yields null.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class FacebookCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var title = doc.DocumentNode.SelectSingleNode("//title[@id='pageTitle']").InnerText;
            var html = Regex.Replace(doc.DocumentNode.InnerHtml, @"\s", "");
            // The capture runs between "videoData:[" and the first "],minQuality", so it has no
            // outer brackets. Re-wrapping it in brackets lets JArray.Parse read it, and [0] takes
            // the first element.
            Regex regex = new Regex(@"(?<=videoData:\[)(.*?)(?=],minQuality)");
            if (regex.IsMatch(html))
            {
                var metaJson = regex.Match(html).ToString();
                var jObj = JArray.Parse("[" + metaJson + "]")[0];
                VideoInfo info = new VideoInfo(originalAddress);
                info.Name = title;
                foreach (var item in new string[] { "hd_src", "sd_src" })
                {
                    var qVal = jObj[item];
                    if (qVal != null)
                    {
                        // A JSON null converts to an empty string, so a source whose value is null
                        // is skipped, just like a missing key.
                        if (!string.IsNullOrEmpty(qVal.ToString()))
                        {
                            DownloadMetadata metadata = new DownloadMetadata();
                            metadata.VideoAddress = qVal.ToString();
                            metadata.Format = GetVideoFormat(metadata.VideoAddress);
                            if (item == "hd_src")
                            {
                                metadata.Quality = VideoQuality.VR_720P;
                            }
                            else if (item == "sd_src")
                            {
                                metadata.Quality = VideoQuality.VR_480P;
                            }
                            info.DownloadMetadatas.Add(metadata);
                        }
                    }
                }
                return info;
            }
            return null;
        }
        public FacebookCrawler()
        {

        }
    }
}
