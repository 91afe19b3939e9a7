/*
 * Builds a session payload from the shared groups plus an optional session group; the shorter
 * constructor tags the hit as Pageview, and the session group may be null.
 */
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class SessionTrackingData : PayloadDataBase
    {
        public SessionParameters SessionParameters { get; set; }

        public SessionTrackingData(GeneralParameters generalParameters, UserParameters userParameters, SessionParameters sessionParameters)
            : this(generalParameters, new HitParameters(HitType.Pageview), userParameters, sessionParameters) { }
        public SessionTrackingData(GeneralParameters generalParameters, HitParameters hitParameters, UserParameters userParameters, SessionParameters sessionParameters)
            : base(generalParameters, hitParameters, userParameters)
        {
            // No null check here, unlike social or timing data.
            SessionParameters = sessionParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();

            // Skips the group when null, so the output then holds only the general, hit and user
            // values.
            if (null != SessionParameters)
            {
                dataCompositor.Add(SessionParameters);
            }

            return dataCompositor.ToString();
        }
    }
}
