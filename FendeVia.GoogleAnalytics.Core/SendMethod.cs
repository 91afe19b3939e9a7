/*
 * Byte enum of two request styles: Post is 0, Get is 1.
 */
namespace FendeVia.GoogleAnalytics.Core
{
    public enum SendMethod : byte
    {
        Post,
        Get,
    }
}
