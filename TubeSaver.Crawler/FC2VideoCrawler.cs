/*
 * Resolves a video page in three network steps. A first request collects the site's cookies. An
 * external API is then asked for the FLV address, using a SHA-256 check value over the video id.
 * Finally the page is loaded again to read its og:title. The result has one FLV entry that carries
 * the collected cookies and a fixed set of browser-like headers, with multi-threaded download off.
 * An empty API answer makes the method return null.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class FC2VideoCrawler : WebCrawler
    {
        public FC2VideoCrawler()
        {

        }

        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            // This request is made only to obtain cookies. HttpWebResponse.Cookies is filled only
            // when the request has a CookieContainer, hence the empty container set below.
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(originalAddress);
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:10.0.2) Gecko/20100101 Firefox/10.0.2";
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
            request.CookieContainer = new CookieContainer();
            HttpWebResponse cookieResponse = (HttpWebResponse)request.GetResponse();
            // The cookies are copied into their own container so they remain available to the
            // downloader after the response is closed.
            CookieContainer cc = new CookieContainer();
            cc.Add(cookieResponse.Cookies);
            cookieResponse.Close();

            // The id is the alphanumeric run after "content/". An address without that segment
            // gives an empty id.
            string vid = Regex.Match(originalAddress, @"content/([0-9a-zA-Z]+)").Groups[1].ToString();
            // The check value is the lowercase hex SHA-256 of the id with a fixed suffix appended.
            string checkValue = Sha256Encode(vid + "FC2_API_SALT_PLACEHOLDER");
            var apiUrl = "http://himado.in/fc2/api/fc2flvPath.php?up_id=" + vid + "&ck=" + checkValue;
            // Singleline lets "." cross newlines, and the greedy (.+) spans from the first <url>
            // to the last </url>. No match yields an empty string, which triggers the null return.
            var vurl = Regex.Match(GetRequest(apiUrl, originalAddress), "<url>(.+)</url>", RegexOptions.Singleline).Groups[1].ToString();

            if (string.IsNullOrEmpty(vurl))
            {
                return null;
            }

            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var title = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                            .Attributes["content"].Value;
            VideoInfo info = new VideoInfo(originalAddress)
            {
                Name = title
            };
            DownloadMetadata metadata = new DownloadMetadata
            {
                Quality = VideoQuality.VR_720P,
                VideoAddress = vurl,
                Format = VideoFormat.FLV
            };
            // The downloader receives the cookies from the first request and these headers to send
            // with its own requests.
            metadata.IsUseMultiThreadDownload = false;
            metadata.CookieContainer = cc;
            var httpHeaders = new List<KeyValuePair<string, string>>();
            httpHeaders.Add(new KeyValuePair<string, string>("User-Agent", "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:7.0.1) Gecko/20100101 Firefox/7.0.1"));
            httpHeaders.Add(new KeyValuePair<string, string>("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*;q=0.8"));
            httpHeaders.Add(new KeyValuePair<string, string>("Accept-Encoding", "gzip, deflate"));
            httpHeaders.Add(new KeyValuePair<string, string>("Accept-Language", "ru-ru,ru;q=0.8,en-us;q=0.5,en;q=0.3"));
            httpHeaders.Add(new KeyValuePair<string, string>("Accept-Charset", "windows-1251,utf-8;q=0.7,*;q=0.7"));
            metadata.HttpHeaders = httpHeaders;
            info.DownloadMetadatas.Add(metadata);
            return info;
        }

        /// <summary>
        /// Sends a blocking GET with the given Referer and a fixed User-Agent, and returns the
        /// whole body as text. The response and reader are disposed when the method exits.
        /// </summary>
        private string GetRequest(string url, string referer)
        {
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Referer = referer;
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:7.0.1) Gecko/20100101 Firefox/7.0.1";

            using (var response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Encoding.Default is the platform's default encoding, so non-ASCII input can hash
        /// differently between environments. BitConverter yields "AB-CD-…", which is turned into
        /// "abcd…".
        /// </summary>
        private string Sha256Encode(string input)
        {
            SHA256Managed sha256Managed = new SHA256Managed();
            byte[] sha256 = sha256Managed.ComputeHash(Encoding.Default.GetBytes(input));
            return BitConverter.ToString(sha256).Replace("-", "").ToLower();
        }
    }
}
