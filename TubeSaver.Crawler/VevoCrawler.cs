using HtmlAgilityPack;

namespace TubeSaver.Crawler
{
    /// <summary>
    /// Reads the title and the stream list from the video data embedded in the page: mp4 streams by
    /// their quality label, and the m3u8 playlist as the whole stream.
    /// </summary>
    public class VevoCrawler : WebCrawler
    {
        public override VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false)
        {
            //http://www.vevo.com/watch/adele/hello/GBBKS1500214
            HtmlWeb web = new HtmlWeb();
            var doc = web.Load(originalAddress);
            var data = ReadEmbeddedObject(doc.DocumentNode.InnerHtml, @"window\.__vevoData\s*=\s*\{");
            if (data == null)
            {
                return null;
            }

            VideoInfo info = new VideoInfo(originalAddress);
            info.Name = data["video"]["title"].ToString();
            foreach (var stream in data["video"]["streams"])
            {
                var url = stream["url"].ToString();
                var format = GetVideoFormat(url);
                var metadata = new DownloadMetadata
                {
                    VideoAddress = url,
                    Format = format,
                    Quality = format == VideoFormat.M3U8FORMAT ? VideoQuality.SOURCE : GetVideoQuality(stream["quality"].ToString())
                };
                info.DownloadMetadatas.Add(metadata);
            }
            return info;
        }
    }
}
