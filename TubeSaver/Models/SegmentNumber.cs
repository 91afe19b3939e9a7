namespace TubeSaver.Models
{
    /// <summary>
    /// How many parallel segments a file is split into, by its size.
    /// </summary>
    public static class SegmentNumber
    {
        public const int SingleSegments = 1;
        public const int FiveSegments = 5;
        public const int TenSegments = 10;
    }
}
