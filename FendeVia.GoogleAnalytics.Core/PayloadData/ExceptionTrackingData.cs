/*
 * Builds an exception hit payload, with a short constructor that supplies HitType.Exception hit
 * parameters. Unlike the other payload types, its own parameters may be null and stay publicly
 * settable. When they are null, the payload holds only what the base compositor produces.
 */
using System;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class ExceptionTrackingData : PayloadDataBase
    {
        public ExceptionsParameters ExceptionsParameters { get; set; }

        public ExceptionTrackingData(
            GeneralParameters generalParameters,
            UserParameters userParameters,
            ExceptionsParameters exceptionsParameters
            )
            : this(generalParameters, new HitParameters(HitType.Exception), userParameters, exceptionsParameters) { }

        public ExceptionTrackingData(
            GeneralParameters generalParameters,
            HitParameters hitParameters,
            UserParameters userParameters,
            ExceptionsParameters exceptionsParameters
            )
            : base(generalParameters, hitParameters, userParameters)
        {
            ExceptionsParameters = exceptionsParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();

            // A null ExceptionsParameters is simply left out rather than rejected.
            if (ExceptionsParameters != null)
            {
                dataCompositor.Add(ExceptionsParameters);
            }

            return dataCompositor.ToString();
        }
    }
}
