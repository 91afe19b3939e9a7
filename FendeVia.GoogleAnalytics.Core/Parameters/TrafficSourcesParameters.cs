/*
 * Holds optional referrer, campaign and ad click identifiers, all strings that stay null until
 * set; nothing here is validated or required.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class TrafficSourcesParameters : ParametersBase
    {
        [PayloadDataKey("dr", isRequried: false)]
        public string DocumentReferrer { get; set; }
        [PayloadDataKey("cn", isRequried: false)]
        public string CampaignName { get; set; }
        [PayloadDataKey("cs", isRequried: false)]
        public string CampaignSource { get; set; }
        [PayloadDataKey("cm", isRequried: false)]
        public string CampaignMedium { get; set; }
        [PayloadDataKey("ck", isRequried: false)]
        public string CampaignKeyword { get; set; }
        [PayloadDataKey("cc", isRequried: false)]
        public string CampaignContent { get; set; }
        [PayloadDataKey("ci", isRequried: false)]
        public string CampaignId { get; set; }
        /// <summary>
        /// Keyed gclid and dclid, the two ad click identifiers; like the rest they are stored
        /// exactly as given.
        /// </summary>
        [PayloadDataKey("gclid", isRequried: false)]
        public string GoogleAdWordsId { get; set; }
        [PayloadDataKey("dclid", isRequried: false)]
        public string GoogleDisplayAdsId { get; set; }
    }
}
