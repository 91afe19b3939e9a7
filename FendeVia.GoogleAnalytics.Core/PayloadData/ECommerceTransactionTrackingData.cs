/*
 * Builds a transaction hit payload by adding the transaction parameters after the general, hit and
 * user groups supplied by the base class.
 */
using FendeVia.GoogleAnalytics.Core.Parameters;
using System;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class ECommerceTransactionTrackingData : PayloadDataBase
    {
        public ECommerceTransactionParameters ECommerceTransactionParameters { get; private set; }

        /// <summary>
        /// Creates a Transaction-type HitParameters, so callers pass only the general, user and
        /// transaction groups.
        /// </summary>
        public ECommerceTransactionTrackingData(GeneralParameters generalParameters, UserParameters userParameters, ECommerceTransactionParameters ecommerceTransactionParameters)
            : this(generalParameters, new HitParameters(HitType.Transaction), userParameters, ecommerceTransactionParameters)
        { }
        public ECommerceTransactionTrackingData(GeneralParameters generalParameters, HitParameters hitParameters, UserParameters userParameters, ECommerceTransactionParameters ecommerceTransactionParameters)
            : base(generalParameters, hitParameters, userParameters)
        {
            // Unlike the optional groups in page and session data, the transaction group is
            // mandatory and null throws.
            if(null == ecommerceTransactionParameters)
                throw new ArgumentNullException("ecommerceTransactionParameters");

            ECommerceTransactionParameters = ecommerceTransactionParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            // The compositor already holds the base groups, so the transaction values come last.
            var dataCompositor = ProduceDataCompositor();
            dataCompositor.Add(ECommerceTransactionParameters);
            return dataCompositor.ToString();
        }
    }
}
