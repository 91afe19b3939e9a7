namespace TubeSaver.Crawler
{
    /// <summary>
    /// What the program asks of every site's crawler.
    /// </summary>
    public interface IWebCrawler
    {
        VideoInfo RetrieveVideoInfo(string originalAddress, bool decryptSignature = false);

        VideoInfo RetrieveSpecifyVideoInfo(string originalAddress, VideoFormat format, VideoQuality quality);

        string DeciphererDownloadUrl(DecryptObject decryptObject);
    }
}
