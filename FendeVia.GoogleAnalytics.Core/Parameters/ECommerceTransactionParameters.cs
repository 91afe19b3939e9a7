/*
 * Holds transaction-level purchase values; the id is required and fixed at construction, while
 * revenue, shipping and tax stay nullable so unset amounts remain null.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public class ECommerceTransactionParameters : ParametersBase
    {
        [PayloadDataKey("ti", isRequried: true)]
        public string TransactionId { get; private set; }
        [PayloadDataKey("ta", isRequried: false)]
        public string TransactionAffiliation { get; set; }
        [PayloadDataKey("tr", isRequried: false)]
        public decimal? TransactionRevenue { get; set; }
        [PayloadDataKey("ts", isRequried: false)]
        public decimal? TransactionShipping { get; set; }
        [PayloadDataKey("tt", isRequried: false)]
        public decimal? TransactionTax { get; set; }

        /// <summary>
        /// The only constructor, so every instance, including each item subclass, has a non-empty
        /// TransactionId.
        /// </summary>
        public ECommerceTransactionParameters(string transactionId)
        {
            if (string.IsNullOrEmpty(transactionId))
                throw new ArgumentNullException("transactionId");

            TransactionId = transactionId;
        }
    }
}
