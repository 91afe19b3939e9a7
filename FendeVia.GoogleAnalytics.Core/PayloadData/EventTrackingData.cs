/*
 * Builds an event hit payload. The short constructor supplies HitParameters for HitType.Event and
 * chains to the full one, which hands the shared parameters to the base and requires event
 * parameters.
 */
using System;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class EventTrackingData : PayloadDataBase
    {
        public EventTrackingParameters EventTrackingParameters { get; private set; }

        public EventTrackingData(
            GeneralParameters generalParameters,
            UserParameters userParameters,
            EventTrackingParameters eventTrackingParameters
            )
            : this(generalParameters, new HitParameters(HitType.Event), userParameters, eventTrackingParameters) { }

        public EventTrackingData(
            GeneralParameters generalParameters,
            HitParameters hitParameters,
            UserParameters userParameters,
            EventTrackingParameters eventTrackingParameters
            )
            : base(generalParameters, hitParameters, userParameters)
        {
            // Event parameters are required, and a null value throws ArgumentNullException during
            // construction.
            if (eventTrackingParameters == null)
            {
                throw new ArgumentNullException("eventTrackingParameters");
            }

            EventTrackingParameters = eventTrackingParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();
            // Add appends to the compositor's list, so the event keys follow whatever the base
            // compositor already holds in the generated text.
            dataCompositor.Add(EventTrackingParameters);

            return dataCompositor.ToString();
        }
    }
}
