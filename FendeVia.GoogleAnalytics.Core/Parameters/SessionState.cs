/*
 * Session control values: Start is 0 and End is 1 by default numbering.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public enum SessionState
    {
        Start,
        End,
    }
}
