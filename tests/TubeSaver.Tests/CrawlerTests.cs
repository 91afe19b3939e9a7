/*
 * Checks each site crawler by loading pages through Web.Url and comparing the VideoInfo it
 * returns. The comparison covers the name and, in order, the address, format and quality of every
 * download entry. Tests also pin down when a crawler returns null or throws, and hand-offs between
 * crawlers, such as Metacafe and TED to YouTube and Saymovie to FC2 or Dailymotion. Where a
 * crawler goes to a fixed https address, the test counts the matching CONNECT entries in Web
 * before and after, proving that exactly one attempt was made. The YouTube tests follow a signed
 * address from a raw s parameter, through a YouTubeDecryptObject, to the final signature
 * parameter.
 */
using System;
using System.Linq;
using TubeSaver.Crawler;
using Xunit;

namespace TubeSaver.Tests
{
    public class CrawlerTests
    {
        /// <summary>
        /// The streams are flat triples of address, format and quality. Two triples mean two
        /// entries, and entry i is compared with items 3i, 3i+1 and 3i+2, so order matters.
        /// </summary>
        private static void AssertStreams(VideoInfo info, string name, params object[] streams)
        {
            Assert.Equal(name, info.Name);
            Assert.Equal(streams.Length / 3, info.DownloadMetadatas.Count);
            for (int i = 0; i < info.DownloadMetadatas.Count; i++)
            {
                Assert.Equal(streams[i * 3], info.DownloadMetadatas[i].VideoAddress);
                Assert.Equal(streams[i * 3 + 1], info.DownloadMetadatas[i].Format);
                Assert.Equal(streams[i * 3 + 2], info.DownloadMetadatas[i].Quality);
            }
        }

        [Fact]
        public void FacebookReadsHdAndSdSourcesAndGivesNullWithoutVideoData()
        {
            var crawler = new FacebookCrawler();
            // The hd source maps to VR_720P and the sd source to VR_480P, with each format
            // following its address's extension here; the query string on the hd address is kept.
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("facebook/video.html")), "Cat video | Facebook",
                "http://fb.test/hd.mp4?x=1", VideoFormat.MP4, VideoQuality.VR_720P,
                "http://fb.test/sd.flv", VideoFormat.FLV, VideoQuality.VR_480P);
            // A page without video data gives null rather than an exception.
            Assert.Null(crawler.RetrieveVideoInfo(Web.Url("facebook/photo.html")));
        }

        [Fact]
        public void DailymotionReadsItsQualityTableAndTakesThePlaylistsVideo()
        {
            var crawler = new DailymotionCrawler();
            // Entries keep the order of the quality table, the 380 entry maps to VR_360P, and the
            // "&b" part of an address survives unchanged.
            AssertStreams(crawler.RetrieveVideoInfo("http://www.dailymotion.com/video/x3pb7hl"), "Dailymotion clip",
                "http://dm.test/240.mp4", VideoFormat.MP4, VideoQuality.VR_240P,
                "http://dm.test/380.mp4?auth=a&b", VideoFormat.MP4, VideoQuality.VR_360P,
                "http://dm.test/720.mp4", VideoFormat.MP4, VideoQuality.VR_720P);

            // The playlist form turns into the fixed https video address, which is not served here.
            var connects = Web.Count("CONNECT www.dailymotion.com:443");
            // The #video= fragment of a playlist address is turned into a video address; the fetch
            // then throws, and the CONNECT count rises by one.
            Assert.ThrowsAny<Exception>(() => crawler.RetrieveVideoInfo("http://www.dailymotion.com/playlist/x1#video=x3pb7hl"));
            Assert.Equal(connects + 1, Web.Count("CONNECT www.dailymotion.com:443"));
            // A playlist address with no #video= fragment throws IndexOutOfRangeException instead
            // of returning null.
            Assert.Throws<IndexOutOfRangeException>(() => crawler.RetrieveVideoInfo("http://www.dailymotion.com/playlist/x1"));
        }

        [Fact]
        public void AnyclipBuildsTheCdnAddressFromTheClipId()
        {
            // The single entry's address is built on cdn1.anyclip.com from the clip id Ab12Cd and
            // is given MP4 at VR_720P.
            AssertStreams(new AnyclipCrawler().RetrieveVideoInfo(Web.Url("anyclip/movie.html")), "Anyclip scene",
                "http://cdn1.anyclip.com/Ab12Cd.mp4", VideoFormat.MP4, VideoQuality.VR_720P);
        }

        [Fact]
        public void InstagramTakesOgVideoAndFailsWithoutIt()
        {
            var crawler = new InstagramCrawler();
            // A video page yields one MP4 entry at VR_720P, and a photo page yields null.
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("instagram/video.html")), "Instagram video",
                "http://ig.test/v.mp4", VideoFormat.MP4, VideoQuality.VR_720P);
            Assert.Null(crawler.RetrieveVideoInfo(Web.Url("instagram/photo.html")));
        }

        [Fact]
        public void StupidVideosNestsTheFlvInFoldersOfItsId()
        {
            // In this case the file ab12cd34.flv sits under 2/00 followed by folders made of its
            // first two-character pieces: ab, 12 and cd.
            AssertStreams(new StupidVideosCrawler().RetrieveVideoInfo(Web.Url("stupidvideos/puppy.html")), "Stupid puppy",
                "http://videos.stupidvideos.com/2/00/ab/12/cd/ab12cd34.flv", VideoFormat.FLV, VideoQuality.VR_720P);
        }

        [Fact]
        public void LiveLeakKeepsTheFirstMp4SourceOfEachLabel()
        {
            // One entry per label is expected, hd before sd, with hd mapped to VR_480P and sd to
            // VR_360P.
            AssertStreams(new LiveLeakCrawler().RetrieveVideoInfo(Web.Url("liveleak/view.html")), "LiveLeak clip",
                "http://ll.test/first_hd.mp4", VideoFormat.MP4, VideoQuality.VR_480P,
                "http://ll.test/first_sd.mp4", VideoFormat.MP4, VideoQuality.VR_360P);
        }

        [Fact]
        public void MetacafeTakesEachOfItsBranches()
        {
            var crawler = new MetacafeCrawler();
            // An an- id in the path leads to the anyclip CDN address built from the number
            // 4311813. The next three pages exercise the videourl, flashvars and param branches,
            // and the param page yields sd before hd.
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("metacafe/watch/an-4311813/flesh_eating_spider/")), "Flesh eating spider",
                "http://cdn1.anyclip.com/4311813.mp4", VideoFormat.MP4, VideoQuality.VR_720P);
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("metacafe/videourl.html")), "Metacafe HD",
                "http://mc.test/video.flv", VideoFormat.FLV, VideoQuality.VR_720P);
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("metacafe/flashvars.html")), "Metacafe player",
                "http://mc.test/alt.mp4", VideoFormat.MP4, VideoQuality.VR_720P);
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("metacafe/param.html")), "Metacafe param",
                "http://mc.test/sd.mp4", VideoFormat.MP4, VideoQuality.VR_360P,
                "http://mc.test/hd.mp4", VideoFormat.MP4, VideoQuality.VR_720P);

            // A yt- id goes to the fixed https YouTube address, which is not served here.
            var connects = Web.Count("CONNECT www.youtube.com:443");
            // A yt- id hands off to the YouTube address, so this throws after one CONNECT attempt.
            Assert.ThrowsAny<Exception>(() => crawler.RetrieveVideoInfo(Web.Url("metacafe/watch/yt-qUOsqTajnKs/kid/")));
            Assert.Equal(connects + 1, Web.Count("CONNECT www.youtube.com:443"));
        }

        [Fact]
        public void NineGagGivesNullForASourceThatIsNotYouTube()
        {
            // A post whose source is not YouTube gives null instead of an exception.
            Assert.Null(new _9GAGCrawler().RetrieveVideoInfo(Web.Url("9gag/post.html")));
        }

        [Fact]
        public void BreakSortsItsMediaListIntoHeightBands()
        {
            // Media entries land in height bands (240, 360 and 1080 here), and each keeps its own
            // format, so FLV and MP4 mix in one list.
            AssertStreams(new BreakCrawler().RetrieveVideoInfo(Web.Url("break/royal-flush.html")), "Royal flush",
                "http://media1.break.test/a_240.flv", VideoFormat.FLV, VideoQuality.VR_240P,
                "http://media1.break.test/a_360.mp4", VideoFormat.MP4, VideoQuality.VR_360P,
                "http://media1.break.test/a_1080.mp4", VideoFormat.MP4, VideoQuality.VR_1080P);
        }

        /// <summary>
        /// A shared check for FC2 results, reached either directly or through Saymovie. The entry
        /// turns off multithreaded download and carries a cookie container and exactly five
        /// headers.
        /// </summary>
        private static void AssertFC2Clip(VideoInfo info)
        {
            AssertStreams(info, "FC2 clip", "http://fc2.test/clip.flv", VideoFormat.FLV, VideoQuality.VR_720P);
            Assert.False(info.DownloadMetadatas[0].IsUseMultiThreadDownload);
            Assert.NotNull(info.DownloadMetadatas[0].CookieContainer);
            Assert.Equal(5, info.DownloadMetadatas[0].HttpHeaders.Count());
        }

        [Fact]
        public void FC2AsksItsApiForTheStreamAddress()
        {
            // The up_id is the content id taken from the video address, and ck is empty. The count
            // rising by one shows that the crawler asked this API exactly once.
            const string api = "http://himado.in/fc2/api/fc2flvPath.php?up_id=20160608FibFJwwv&ck=";
            var asked = Web.Count(api);
            AssertFC2Clip(new FC2VideoCrawler().RetrieveVideoInfo("http://video.fc2.com/ru/content/20160608FibFJwwv"));
            Assert.Equal(asked + 1, Web.Count(api));
        }

        [Fact]
        public void SaymovieHandsOverToTheSiteOfItsVideo()
        {
            var crawler = new SaymovieCrawler();
            // Saymovie pages pass on to the FC2 or Dailymotion crawler according to their video,
            // and a page with no FC2 id gives null.
            AssertFC2Clip(crawler.RetrieveVideoInfo(Web.Url("saymove/fc2.html")));
            Assert.Equal("Dailymotion clip", crawler.RetrieveVideoInfo(Web.Url("saymove/dailymotion.html")).Name);
            Assert.Null(crawler.RetrieveVideoInfo(Web.Url("saymove/fc2-noid.html")));
        }

        [Fact]
        public void YouTubeReadsMuxedStreamsAndPairsVideoOnlyWithAudio()
        {
            var crawler = new YouTubeCrawler();
            var address = Web.Url("youtube/plain/watch?v=abc");
            const string stream = "http://yt.test/videoplayback?itag={0}&id=1";
            var info = crawler.RetrieveVideoInfo(address);
            // The three muxed streams (itag 22, 18 and 43) come first, then video-only 137, which
            // carries audio 140 as its AudioAddress. With no signature present, no entry has a
            // DecryptObject.
            AssertStreams(info, "Plain clip",
                string.Format(stream, 22), VideoFormat.MP4, VideoQuality.VR_720P,
                string.Format(stream, 18), VideoFormat.MP4, VideoQuality.VR_360P,
                string.Format(stream, 43), VideoFormat.WEBM, VideoQuality.VR_360P,
                string.Format(stream, 137), VideoFormat.MP4, VideoQuality.VR_1080P);
            Assert.Equal(string.Format(stream, 140), info.DownloadMetadatas[3].AudioAddress);
            Assert.All(info.DownloadMetadatas.Take(3), dm => Assert.Null(dm.AudioAddress));
            Assert.All(info.DownloadMetadatas, dm => Assert.Null(dm.DecryptObject));

            // Only the entry matching format and quality is returned, still paired with its audio,
            // and a combination that is not offered gives null.
            var pair = crawler.RetrieveSpecifyVideoInfo(address, VideoFormat.MP4, VideoQuality.VR_1080P);
            AssertStreams(pair, "Plain clip", string.Format(stream, 137), VideoFormat.MP4, VideoQuality.VR_1080P);
            Assert.Equal(string.Format(stream, 140), pair.DownloadMetadatas[0].AudioAddress);
            Assert.Null(crawler.RetrieveSpecifyVideoInfo(address, VideoFormat.FLV, VideoQuality.VR_480P));
        }

        [Fact]
        public void YouTubeDeciphersSignaturesWithThePlayerScript()
        {
            var address = Web.Url("youtube/cipher/watch?v=xyz");
            // Without deciphering, the address keeps its raw s value, and the DecryptObject
            // records which player script to use later.
            var info = new YouTubeCrawler().RetrieveVideoInfo(address);
            var muxed = info.DownloadMetadatas[0];
            Assert.Equal("http://yt.test/videoplayback?itag=22&id=1&s=ABCDEFGHIJ", muxed.VideoAddress);
            var decryptObject = Assert.IsType<YouTubeDecryptObject>(muxed.DecryptObject);
            Assert.Equal(Web.Url("youtube/cipher/player.js"), decryptObject.PlayerScriptAddress);

            // The program hands the address to the crawler of the original site, which may pass it on.
            decryptObject.DownloadUrl = muxed.VideoAddress;
            // Another site's crawler can decipher the YouTube object: the s parameter is replaced
            // by signature= with the deciphered value, and the rest of the address is kept.
            Assert.Equal("http://yt.test/videoplayback?itag=22&id=1&signature=HGFEACBD", new SaymovieCrawler().DeciphererDownloadUrl(decryptObject));

            // Passing true deciphers during retrieval. The video and audio addresses each get
            // their own signature, and no DecryptObject is left on any entry.
            var deciphered = new YouTubeCrawler().RetrieveVideoInfo(address, true);
            Assert.Equal("http://yt.test/videoplayback?itag=22&id=1&signature=HGFEACBD", deciphered.DownloadMetadatas[0].VideoAddress);
            Assert.Equal("http://yt.test/videoplayback?itag=137&id=1&signature=HGFEACBD", deciphered.DownloadMetadatas[1].VideoAddress);
            Assert.Equal("http://yt.test/videoplayback?itag=140&id=1&signature=76540213", deciphered.DownloadMetadatas[1].AudioAddress);
            Assert.All(deciphered.DownloadMetadatas, dm => Assert.Null(dm.DecryptObject));
        }

        [Fact]
        public void VimeoReadsTheProgressiveFilesOfItsPlayerConfiguration()
        {
            // The 540 file falls into the VR_720P band, between the 360 and 1080 entries.
            AssertStreams(new VimeoCrawler().RetrieveVideoInfo(Web.Url("vimeo/76979871")), "Vimeo clip",
                "http://vod.vimeo.test/360.mp4", VideoFormat.MP4, VideoQuality.VR_360P,
                "http://vod.vimeo.test/540.mp4", VideoFormat.MP4, VideoQuality.VR_720P,
                "http://vod.vimeo.test/1080.mp4", VideoFormat.MP4, VideoQuality.VR_1080P);
        }

        [Fact]
        public void TwitterReadsTheVideoAddressOfItsPlayerPage()
        {
            var crawler = new TwitterCrawler();
            // The name comes from the page title. The live status gives an M3U8 entry whose
            // quality is SOURCE.
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("twitter/status/766620640133849088")), "NASA on Twitter: \"Launch!\"",
                "http://video.twimg.test/launch.mp4", VideoFormat.MP4, VideoQuality.VR_720P);
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("twitter/status/2")), "Live on Twitter",
                "http://video.twimg.test/live.m3u8", VideoFormat.M3U8FORMAT, VideoQuality.SOURCE);
        }

        [Fact]
        public void VineTakesItsStreamMeta()
        {
            // The query string versionId=1 stays on the loop address.
            AssertStreams(new VineCrawler().RetrieveVideoInfo(Web.Url("vine/v/iFJMqm3zdXg")), "Vine loop",
                "http://v.cdn.vine.test/r/videos/loop.mp4?versionId=1", VideoFormat.MP4, VideoQuality.VR_720P);
        }

        [Fact]
        public void VevoReadsTheStreamsOfItsEmbeddedData()
        {
            // The embedded streams keep their order: 1080, then 360, then the master playlist as
            // M3U8 at SOURCE quality.
            AssertStreams(new VevoCrawler().RetrieveVideoInfo(Web.Url("vevo/watch/adele/hello")), "Adele - Hello",
                "http://vevo.test/1080.mp4", VideoFormat.MP4, VideoQuality.VR_1080P,
                "http://vevo.test/360.mp4", VideoFormat.MP4, VideoQuality.VR_360P,
                "http://vevo.test/master.m3u8", VideoFormat.M3U8FORMAT, VideoQuality.SOURCE);
        }

        [Fact]
        public void TedReadsTheNativeDownloadsAndHandsLessonsToYouTube()
        {
            var crawler = new TedCrawler();
            // The light, plain and 480p downloads map to VR_240P, VR_360P and VR_480P.
            AssertStreams(crawler.RetrieveVideoInfo(Web.Url("ted/talks/schools")), "Ken Robinson: Do schools kill creativity?",
                "http://download.ted.test/66-light.mp4", VideoFormat.MP4, VideoQuality.VR_240P,
                "http://download.ted.test/66.mp4", VideoFormat.MP4, VideoQuality.VR_360P,
                "http://download.ted.test/66-480p.mp4", VideoFormat.MP4, VideoQuality.VR_480P);

            // The lesson's video goes to the fixed https YouTube address, which is not served here.
            var connects = Web.Count("CONNECT www.youtube.com:443");
            // A lesson page hands off to YouTube and throws after one CONNECT attempt.
            Assert.ThrowsAny<Exception>(() => crawler.RetrieveVideoInfo(Web.Url("ted/lessons/germs")));
            Assert.Equal(connects + 1, Web.Count("CONNECT www.youtube.com:443"));
        }
    }
}
