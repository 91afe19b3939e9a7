/*
 * Byte-backed flag enum; False and True are pinned to 0 and 1.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public enum BooleanFlag:byte
    {
        False = 0,
        True = 1,
    }
}
