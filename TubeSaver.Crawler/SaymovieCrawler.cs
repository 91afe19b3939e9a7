/*
 * Resolves a Saymove page to the crawler of the site that hosts its video. It reads the
 * "&video_id=" and "&site=" values from the raw page HTML. When both are found, the site string
 * picks YouTube, FC2 or Dailymotion. Otherwise the og:site_name meta decides, and SayMove! pages
 * follow an outbound link to YouTube. Each Handle helper builds the target address and returns
 * that crawler's result unchanged, including a null result.
 */
using HtmlAgilityPack;
using System;
using System.Text.RegularExpressions;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// Saymove pages wrap videos from other sites, and each one is routed to that site's crawler by
    /// the site and id in the page.
    /// </summary>
    public class SaymovieCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var html = doc.DocumentNode.InnerHtml;
            //http://www.saymove.com/videos/section/sectionsitepopularvideo/1251143424
            //http://www.saymove.com/videos/section/sitesearch/852320267?movieid=2443763
            //http://www.saymove.com/videos/section/sectionsitepopularvideo/722968042
            var idSearch = Regex.Match(html, @"&video_id=(.+?)&", RegexOptions.Singleline);
            // The lazy groups stop at the next '&'. For example, "&site=youtube.com&x" gives
            // "youtube.com". Singleline lets a value span line breaks.
            var siteSearch = Regex.Match(html, @"&site=(.+?)&", RegexOptions.Singleline);

            // A failed match yields an empty group value, so reading these before the Success
            // checks does not throw.
            var videoId = idSearch.Groups[1].Value;
            var site = siteSearch.Groups[1].Value;

            // Without both pairs, the site is identified by og:site_name instead.
            if (!idSearch.Success || !siteSearch.Success)
            {
                // A page without an og:site_name meta makes SelectSingleNode return null, and this
                // line throws.
                site = doc.DocumentNode.SelectSingleNode("//meta[@property='og:site_name']").Attributes["content"].Value;
                // For SayMove! pages, the second blank-target anchor inside the box02 divs is
                // taken as a YouTube address. With no such anchors the null node list throws, and
                // with only one the index throws.
                if (site == "SayMove!")
                {
                    //www.saymove.com/videos/section/sitesearch/eb265723f757?movieid=2026955
                    var url = doc.DocumentNode.SelectNodes("//div[@class='box02']//a[@target='_blank']")[1].Attributes["href"].Value;
                    return this.HandleYouTubeExt(url);
                }
                else if (site == "FC2 Video" && idSearch.Success)
                {
                    //http://www.saymove.com/videos/section/sectionhotvideothisweek/2018149960
                    return this.HandleFC2Video(videoId);
                }
            }
            else
            {
                // The checks run in order, so a site string containing several of these hosts goes
                // to the first one listed.
                if (site.Contains("youtube.com"))
                {
                    return this.HandleYouTube(videoId);
                }
                else if (site.Contains("video.fc2.com"))
                {
                    return this.HandleFC2Video(videoId);
                }
                else if (site.Contains("dailymotion.com"))
                {
                    return this.HandleDailymotion(videoId);
                }
            }
            // Unrecognised sites, and FC2 pages without the id, return null.
            return null;
        }

        /// <summary>
        /// Deciphering is delegated to YouTubeCrawler, matching the YouTube routes above.
        /// </summary>
        public override string DeciphererDownloadUrl(DecryptObject decryptObject)
        {
            return new YouTubeCrawler().DeciphererDownloadUrl(decryptObject);
        }

        public SaymovieCrawler()
        {

        }

        private VideoInfo HandleYouTube(string videoId)
        {
            string url = "http://www.youtube.com/watch?v=" + videoId;
            return new YouTubeCrawler().RetrieveVideoInfo(url);
        }

        private VideoInfo HandleDailymotion(string videoId)
        {
            string url = "http://www.dailymotion.com/video/" + videoId;
            return new DailymotionCrawler().RetrieveVideoInfo(url);
        }

        private VideoInfo HandleYouTubeExt(string videoUrl)
        {
            return new YouTubeCrawler().RetrieveVideoInfo(videoUrl);
        }

        private VideoInfo HandleDailymotionExt(string videoUrl)
        {
            return new DailymotionCrawler().RetrieveVideoInfo(videoUrl);
        }

        /// <summary>
        /// Builds the FC2 content address from the id. For example, "20160608FibFJwwv" gives
        /// ".../ru/content/20160608FibFJwwv".
        /// </summary>
        private VideoInfo HandleFC2Video(string videoId)
        {
            //http://www.saymove.com/videos/section/sectionhotvideothisweek/2777777777
            //http://video.fc2.com/ru/content/20160608FibFJwwv
            string url = "http://video.fc2.com/ru/content/" + videoId;
            // FC2VideoCrawler returns null when its API lookup yields no address, and that null is
            // passed back unchanged.
            return new FC2VideoCrawler().RetrieveVideoInfo(url);
        }
    }
}
