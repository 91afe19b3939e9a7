/*
 * Builds an item hit payload. The short constructor supplies HitParameters for HitType.Item and
 * chains to the full one, which hands the shared parameters to the base and requires item
 * parameters.
 */
using System;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class ECommerceItemTrackingData : PayloadDataBase
    {
        public ECommerceItemParameters ECommerceItemParameters { get; private set; }

        public ECommerceItemTrackingData(
            GeneralParameters generalParameters,
            UserParameters userParameters,
            ECommerceItemParameters ecommerceItemParameters
            )
            : this(generalParameters, new HitParameters(HitType.Item), userParameters, ecommerceItemParameters) { }

        public ECommerceItemTrackingData(
            GeneralParameters generalParameters,
            HitParameters hitParameters,
            UserParameters userParameters,
            ECommerceItemParameters ecommerceItemParameters
            )
            : base(generalParameters, hitParameters, userParameters)
        {
            // Item parameters are required, and a null value throws ArgumentNullException during
            // construction.
            if (ecommerceItemParameters == null)
            {
                throw new ArgumentNullException("ecommerceItemParameters");
            }

            ECommerceItemParameters = ecommerceItemParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();
            // Add appends to the compositor's list, so the item keys follow whatever the base
            // compositor already holds in the generated text.
            dataCompositor.Add(ECommerceItemParameters);

            return dataCompositor.ToString();
        }
    }
}
