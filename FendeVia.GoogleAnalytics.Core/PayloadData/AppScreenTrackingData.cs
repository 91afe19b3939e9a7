using System;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    /// <summary>
    /// Google analytics cross-platform app screen tracking data payload(v=1).
    /// </summary>
    public class AppScreenTrackingData : PayloadDataBase
    {
        public ContentInformationParameters ContentInformationParameters { get; private set; }

        public AppTrackingParameters AppTrackingParameters { get; set; }

        /// <summary>
        /// This overload fixes the hit type to Screenview.
        /// </summary>
        public AppScreenTrackingData(
            GeneralParameters generalParameters,
            UserParameters userParameters,
            ContentInformationParameters contentInfoParameters,
            AppTrackingParameters appTrackingParameters = null
            )
            : this(generalParameters,
                   new HitParameters(HitType.Screenview),
                   userParameters,
                   contentInfoParameters,
                   appTrackingParameters)
        {
            
        }

        /// <summary>
        /// Construct a app screen tracking data message object.
        /// </summary>
        /// <param name="generalParameters">The general parameters</param>
        /// <param name="hitParameters">The hit spatial parameters.</param>
        /// <param name="userParameters">The user parameters.</param>
        /// <param name="contentInfoParameters">Content information. For app tracking, this parameter is meant to specify the name of the screen along with its application Id to produce a page view like end point.</param>
        /// <param name="appTrackingParameters">App based tracking parameters(optional, if data are sent out from a non-app context).</param>
        public AppScreenTrackingData(
            GeneralParameters generalParameters,
            HitParameters hitParameters,
            UserParameters userParameters,
            ContentInformationParameters contentInfoParameters,
            AppTrackingParameters appTrackingParameters = null
            )
            : base(generalParameters, hitParameters, userParameters)
        {
            // Content information is required. App tracking parameters may be null for hits sent
            // from outside an app.
            if (contentInfoParameters == null)
            {
                throw new ArgumentNullException("contentInfoParameters");
            }

            ContentInformationParameters = contentInfoParameters;
            AppTrackingParameters = appTrackingParameters;
        }

        /// <summary>
        /// Content parameters are added after the base compositor's parameters, and app parameters
        /// last when present. This order sets the key order in the output, apart from z.
        /// </summary>
        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();

            dataCompositor.Add(ContentInformationParameters);

            // AppTrackingParameters has a public setter, so it can be null by the time the payload
            // is built.
            if (AppTrackingParameters != null)
            {
                dataCompositor.Add(AppTrackingParameters);
            }

            return dataCompositor.ToString();
        }
    }
}
