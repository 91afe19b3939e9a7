/*
 * Carries two optional experiment values, an identifier and a variant, each tagged with its
 * payload key.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class ContentExperimentsParameters : ParametersBase
    {
        [PayloadDataKey("xid", isRequried: false)]
        public string ExperimentId { get; set; }
        [PayloadDataKey("xvar", isRequried: false)]
        public string ExperimentVariant { get; set; }
    }
}
