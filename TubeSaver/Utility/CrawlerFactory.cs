/*
 * Picks a crawler for a video address by its host name. The string is parsed as an absolute URI
 * and the host is lower-cased. A download hit is sent for that host, and an exact match against a
 * fixed host list decides which crawler is built. Hosts not in the list give null, so callers must
 * check the result before using it.
 */
using TubeSaver.Crawler;
using TubeSaver.GoogleAnalytics;
using System;

namespace TubeSaver.Utility
{
    public static class CrawlerFactory
    {
        public static IWebCrawler CreateWebCrawler(string videoSourcePath)
        {
            // Throws UriFormatException for a relative or malformed path and ArgumentNullException
            // for null, so no crawler is chosen for such input.
            Uri validedUri = new Uri(videoSourcePath, UriKind.Absolute);
            string host = validedUri.Host.ToLower();

            // Sent before the switch, so hosts that end in a null result are reported as well.
            TubeSaverGAHitsTracker.Instance.SendDownloadHitAsync(host);
            switch (host)
            {
                case "www.youtube.com":
                case "youtu.be":
                case "youtube.com":
                    return new YouTubeCrawler();
                case "vimeo.com":
                    return new VimeoCrawler();
                case "www.facebook.com":
                    return new FacebookCrawler();
                case "www.dailymotion.com":
                    return new DailymotionCrawler();
                case "www.break.com":
                    return new BreakCrawler();
                case "www.liveleak.com":
                    return new LiveLeakCrawler();
                case "www.metacafe.com":
                    return new MetacafeCrawler();
                case "video.anyclip.com":
                    return new AnyclipCrawler();
                case "on.aol.com":
                case "www.aol.com":
                    return new AolOnCrawler();
                case "twitter.com":
                    return new TwitterCrawler();
                case "vine.co":
                    return new VineCrawler();
                case "www.vevo.com":
                    return new VevoCrawler();
                case "www.ted.com":
                case "ed.ted.com":
                    return new TedCrawler();
                case "www.stupidvideos.com":
                    return new StupidVideosCrawler();
                case "say-move.org":
                    return new SaymovieCrawler();
                case "video.fc2.com":
                case "jinniumovie.be":
                    return new FC2VideoCrawler();
	    case "9gag.com":
	    	return new _9GAGCrawler();
                case "www.instagram.com":
                    return new InstagramCrawler();
            };
            return null;
        }
    }
}
