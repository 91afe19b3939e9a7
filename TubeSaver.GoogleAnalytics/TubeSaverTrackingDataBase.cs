/*
 * Shared base for the app's hit payloads, adding app and system info groups to the general, hit
 * and user groups that the library base takes. Subclasses call base.ProduceDataCompositor and then
 * add their own groups. The composed order is whatever the library base adds, then the app group,
 * then the system info group, then the subclass groups. ProducePlainPayloadData serializes that
 * result into the payload string.
 */
using FendeVia.GoogleAnalytics.Core;
using FendeVia.GoogleAnalytics.Core.Parameters;
using FendeVia.GoogleAnalytics.Core.PayloadData;

namespace TubeSaver.GoogleAnalytics
{
    public class TubeSaverTrackingDataBase : PayloadDataBase
    {
        public AppTrackingParameters AppTrackingParameters { get; private set; }

        public SystemInfoParameters SystemInfoParameters { get; private set; }

        public TubeSaverTrackingDataBase(GeneralParameters generalParameters, HitParameters hitParameters,
            UserParameters userParameters, AppTrackingParameters appTrackingParameters = null,
            SystemInfoParameters systemInfoParameters = null)
            : base(generalParameters, hitParameters, userParameters)
        {
            AppTrackingParameters = appTrackingParameters;
            SystemInfoParameters = systemInfoParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            return ProduceDataCompositor().ToString();
        }

        protected override PayloadDataCompositor ProduceDataCompositor()
        {
            var compositor = base.ProduceDataCompositor();

            compositor.Add(AppTrackingParameters);
            compositor.Add(SystemInfoParameters);

            return compositor;
        }
    }
}
