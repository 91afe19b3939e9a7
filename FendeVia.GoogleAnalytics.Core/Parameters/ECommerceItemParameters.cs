/*
 * Describes one purchased item and inherits the transaction fields, so an item carries both its
 * own keys and the transaction id.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class ECommerceItemParameters : ECommerceTransactionParameters
    {
        [PayloadDataKey("in", isRequried: true)]
        public string ItemName { get; private set; }
        [PayloadDataKey("ip", isRequried: false)]
        public decimal? ItemPrice { get; set; }
        [PayloadDataKey("iq", isRequried: false)]
        public long? ItemQuantity { get; set; }
        [PayloadDataKey("ic", isRequried: false)]
        public string ItemCode { get; set; }
        [PayloadDataKey("iv", isRequried: false)]
        public string ItemCategory { get; set; }
        [PayloadDataKey("cu", isRequried: false)]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// The base constructor validates transactionId first, so an empty transaction id throws
        /// before itemName is checked; both reject null and empty.
        /// </summary>
        public ECommerceItemParameters(string itemName, string transactionId)
            : base(transactionId)
        {
            if(string.IsNullOrEmpty(itemName))
                throw new ArgumentNullException("itemName");

            ItemName = itemName;
        }
    }
}
