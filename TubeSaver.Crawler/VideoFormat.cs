namespace TubeSaver.Crawler
{
    public enum VideoFormat
    {
        MP4,
        FLV,
        WEBM,
        M3U8FORMAT,

        /// <summary>
        /// Never offered by a crawler; the new-task dialog uses it as "no format chosen yet".
        /// </summary>
        M3U8FORMAT_VIDEO_ONLY,
    }
}
