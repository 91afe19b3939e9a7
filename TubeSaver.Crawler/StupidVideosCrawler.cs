/*
 * Reads a videoID from the page's script and splits its first six characters into three
 * two-character folder names. It builds one FLV address under a fixed host path from these,
 * recorded as 720P.
 */
using HtmlAgilityPack;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    public class StupidVideosCrawler : WebCrawler
    {
        public StupidVideosCrawler()
        {

        }

        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var html = doc.DocumentNode.InnerHtml;
            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']")
                        .Attributes["content"].Value;
            //http://www.countryliving.com/blogs/hot-shots/video/stupidvideos/stupid-puppy-10936

            Regex regex = new Regex(@"(?<=videoID = ')(.*?)(?=';)");
            // The pattern requires the exact spacing "videoID = '" because this HTML is not
            // whitespace-stripped. The id ends at the next "';".
            var id = regex.Match(html).Value;

            // For id "123456789", the folders are "12", "34" and "56", and the address ends in
            // "/12/34/56/123456789.flv". An id shorter than six characters makes Substring throw
            // ArgumentOutOfRangeException.
            var folder1 = id.Substring(0, 2);
            var folder2 = id.Substring(2, 2);
            var folder3 = id.Substring(4, 2);
            var url = "http://videos.stupidvideos.com/2/00/" + folder1 + "/" + folder2 + "/" + folder3 + "/" + id + ".flv";
            var metadata = new DownloadMetadata
            {
                Format = VideoFormat.FLV,
                VideoAddress = url,
                Quality = VideoQuality.VR_720P
            };
            info.DownloadMetadatas.Add(metadata);
            return info;
        }
    }
}
