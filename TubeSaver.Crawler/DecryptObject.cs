/*
 * Abstract holder of a download address, handed to a crawler's DeciphererDownloadUrl.
 */
namespace TubeSaver.Crawler
{
    public abstract class DecryptObject
    {
        public string DownloadUrl { get; set; }
    }
}
