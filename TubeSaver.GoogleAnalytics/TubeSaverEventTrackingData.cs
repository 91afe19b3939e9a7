/*
 * Carries one event hit: the inherited groups plus event fields and optional custom dimensions.
 * The constructor fixes the hit type to Event, and both event groups stay settable, so a caller
 * can build the payload first and fill them in afterwards. ProduceDataCompositor extends the base
 * compositor by adding the event group every time and custom dimensions only when they are set.
 * ProducePlainPayloadData turns that compositor into the payload string.
 */
using FendeVia.GoogleAnalytics.Core;
using FendeVia.GoogleAnalytics.Core.Parameters;
using FendeVia.GoogleAnalytics.Core.PayloadData;

namespace TubeSaver.GoogleAnalytics
{
    public sealed class TubeSaverEventTrackingData : TubeSaverTrackingDataBase
    {
        public EventTrackingParameters EventTrackingParameters { get; set; }

        public CustomDimensionParameters CustomDimensionParameters { get; set; }

        public TubeSaverEventTrackingData(GeneralParameters generalParameters, UserParameters userParameters,
            AppTrackingParameters appTrackingParameters = null, SystemInfoParameters systemInfoParameters = null,
            EventTrackingParameters eventTrackingParameters = null,
            CustomDimensionParameters customDimensionParameters = null)
            : base(generalParameters, new HitParameters(HitType.Event), userParameters, appTrackingParameters, systemInfoParameters)
        {
            EventTrackingParameters = eventTrackingParameters;
            CustomDimensionParameters = customDimensionParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            return ProduceDataCompositor().ToString();
        }

        protected override PayloadDataCompositor ProduceDataCompositor()
        {
            var compositor = base.ProduceDataCompositor();

            compositor.Add(EventTrackingParameters);
            if (CustomDimensionParameters != null)
                compositor.Add(CustomDimensionParameters);

            return compositor;
        }
    }
}
