/*
 * Holds the required hit type, fixed at construction, and an optional non-interaction flag;
 * payload classes build one automatically in their shorter constructors.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class HitParameters : ParametersBase
    {
        [PayloadDataKey("t", isRequried: true, isValueBasedEnum: false)]
        public HitType HitType { get; private set; }
        [PayloadDataKey("ni", isRequried: false, isValueBasedEnum: true)]
        public BooleanFlag? NonInteractionHit { get; set; }

        public HitParameters(HitType hitType)
        {
            HitType = hitType;
        }
    }
}
