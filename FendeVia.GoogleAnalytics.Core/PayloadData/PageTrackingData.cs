/*
 * Builds a page view payload from the shared groups and an optional content information group,
 * which can be null or replaced after construction through its public setter.
 */
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class PageTrackingData : PayloadDataBase
    {
        public ContentInformationParameters ContentInformationParameters { get; set; }

        /// <summary>
        /// Supplies a Pageview hit so callers need not build HitParameters.
        /// </summary>
        public PageTrackingData(GeneralParameters generalParameters, UserParameters userParameters, ContentInformationParameters contentInfoParameters)
            : this(generalParameters, new HitParameters(HitType.Pageview), userParameters, contentInfoParameters)
        { }
        public PageTrackingData(GeneralParameters generalParameters, HitParameters hitParameters, UserParameters userParameters, ContentInformationParameters contentInfoParameters)
            : base(generalParameters, hitParameters, userParameters)
        {
            ContentInformationParameters = contentInfoParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();

            // A null content group is allowed and simply left out, so the payload then has only
            // the base groups.
            if(null != ContentInformationParameters)
            {
                dataCompositor.Add(ContentInformationParameters);
            }

            return dataCompositor.ToString();
        }
    }
}
