/*
 * Hit kinds for HitParameters; payload classes here default to Pageview, Social, Timing or
 * Transaction.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public enum HitType
    {
        Pageview,
        Event,
        Social,
        Timing,
        Screenview,
        Transaction,
        Item,
        Exception,

        NonImplemented,
    }
}
