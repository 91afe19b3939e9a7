/*
 * Carries one exception hit: the inherited groups plus an exception group, with the hit type fixed
 * to Exception. The constructor presets the group as a fatal crash described as "Crash". Only the
 * property reference is private, so callers can still overwrite its fields. The compositor adds
 * the exception group after the base groups, and the payload string is that compositor's text.
 */
using FendeVia.GoogleAnalytics.Core;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace TubeSaver.GoogleAnalytics
{
    public sealed class TubeSaverExceptionTrackingData : TubeSaverTrackingDataBase
    {
        public ExceptionsParameters ExceptionsParameters { get; private set; }

        public TubeSaverExceptionTrackingData(GeneralParameters generalParameters, UserParameters userParameters, AppTrackingParameters appTrackingParameters = null, SystemInfoParameters systemInfoParameters = null)
            : base(generalParameters, new HitParameters(HitType.Exception), userParameters, appTrackingParameters, systemInfoParameters)
        {
            ExceptionsParameters = new ExceptionsParameters();
            ExceptionsParameters.Description = "Crash";
            ExceptionsParameters.IsFatal = BooleanFlag.True;
        }

        protected override string ProducePlainPayloadData()
        {
            return ProduceDataCompositor().ToString();
        }

        protected override PayloadDataCompositor ProduceDataCompositor()
        {
            var compositor = base.ProduceDataCompositor();

            compositor.Add(ExceptionsParameters);

            return compositor;
        }
    }
}
