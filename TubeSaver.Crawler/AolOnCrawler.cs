/*
 * Takes a video id from the page address with a regex, asks a JSON details feed for that id, and
 * turns each mp4 or webm rendition into a download entry. Quality is inferred from a resolution
 * marker in each rendition's URL, with 720P when no marker is found. The HTTP call blocks until it
 * finishes, and a null or empty body makes the method return null instead of a VideoInfo.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class AolOnCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //https://on.aol.com/video/how-to-reduce-cellphone-radiation-505183186?icid=OnHomepageC4_Omega1_Img
            var regex = new Regex(@"(?:aol-video:|https?://(?:(?:www|on)\.)?aol\.com/(?:[^/]+/)*(?:[^/?#&]+-)?)(?<id>[^/?#&]+)");
            // The named group takes what follows an optional hyphen-ended slug in the last path
            // segment. For example, ".../how-to-x-505183186?icid=..." yields 505183186. With the
            // "aol-video:" form, the id is whatever follows the prefix.
            var id = regex.Match(originalAddress).Groups["id"].ToString();
            // 505183186 
            using (HttpClient client = new HttpClient())
            {
                var url = string.Format("https://feedapi.b2c.on.aol.com/v1.0/app/videos/aolon/{0}/details",id);
                // .Result blocks the calling thread, and a failed request surfaces as an
                // AggregateException wrapping the HTTP error.
                var content = client.GetStringAsync(url).Result;
                if (string.IsNullOrEmpty(content))
                {
                    return null;
                }
                var jobj = JObject.Parse(content);
                VideoInfo info = new VideoInfo(originalAddress);
                info.Name = jobj["response"]["data"]["title"].ToString();
                foreach (var item in jobj["response"]["data"]["renditions"])
                {
                    var format = item["format"].ToString();
                    if (format == "mp4" || format == "webm")
                    {
                        var metadata = new DownloadMetadata();
                        // Only "mp4" or "webm" reach this line, so Enum.Parse of the upper-cased
                        // text relies on VideoFormat having MP4 and WEBM members.
                        metadata.Format =(VideoFormat)Enum.Parse(typeof(VideoFormat),format.ToUpper());
                        var address = item["url"].ToString();
                        metadata.VideoAddress = address;
                        // Markers are checked from highest to lowest. For example, an address
                        // containing "x480" gets VR_480P, and one with none of the five markers
                        // falls through to VR_720P.
                        if (address.Contains("x1080"))
                        {
                            metadata.Quality = VideoQuality.VR_1080P;
                        }
                        else if (address.Contains("x720"))
                        {
                            metadata.Quality = VideoQuality.VR_720P;
                        }
                        else if (address.Contains("x480"))
                        {
                            metadata.Quality = VideoQuality.VR_480P;
                        }
                        else if (address.Contains("x360"))
                        {
                            metadata.Quality = VideoQuality.VR_360P;
                        }
                        else if (address.Contains("x240"))
                        {
                            metadata.Quality = VideoQuality.VR_240P;
                        }
                        else
                        {
                            metadata.Quality = VideoQuality.VR_720P;
                        }
                        info.DownloadMetadatas.Add(metadata);
                    }
                }
                return info;
            }
        }
    }
}
