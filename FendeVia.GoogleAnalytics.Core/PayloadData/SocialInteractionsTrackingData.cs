/*
 * Builds a social hit payload: the shorter constructor creates a Social hit type, the social group
 * is required, and rendering appends it after the base groups.
 */
using FendeVia.GoogleAnalytics.Core.Parameters;
using System;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class SocialInteractionsTrackingData : PayloadDataBase
    {
        public SocialInteractionsParameters SocialInteractionsParameters { get; private set; }

        public SocialInteractionsTrackingData(GeneralParameters generalParameters, UserParameters userParameters, SocialInteractionsParameters socialInteractionsParameters)
            : this(generalParameters, new HitParameters(HitType.Social), userParameters, socialInteractionsParameters)
        { }
        /// <summary>
        /// The base constructor checks the shared groups before this body runs, so a null general
        /// group is reported ahead of a null social group.
        /// </summary>
        public SocialInteractionsTrackingData(GeneralParameters generalParameters, HitParameters hitParameters, UserParameters userParameters, SocialInteractionsParameters socialInteractionsParameters)
            : base(generalParameters, hitParameters, userParameters)
        {
            if (null == socialInteractionsParameters)
                throw new ArgumentNullException("socialInteractionsParameters");

            SocialInteractionsParameters = socialInteractionsParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();
            // Appended last, after general, hit and user.
            dataCompositor.Add(SocialInteractionsParameters);
            return dataCompositor.ToString();
        }
    }
}
