namespace TubeSaver.Crawler
{
    /// <summary>
    /// Ascending order: the new-task dialog sorts the qualities by their number.
    /// </summary>
    public enum VideoQuality
    {
        SOURCE,
        VR_240P,
        VR_360P,
        VR_480P,
        VR_720P,
        VR_1080P,
    }
}
