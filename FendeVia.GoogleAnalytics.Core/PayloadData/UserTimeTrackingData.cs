/*
 * Builds a timing hit payload, defaulting the hit type to Timing and requiring a timing group,
 * which is appended after the general, hit and user groups.
 */
using FendeVia.GoogleAnalytics.Core.Parameters;
using System;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public class UserTimeTrackingData : PayloadDataBase
    {
        public TimingParameters TimingParameters { get; private set; }

        public UserTimeTrackingData(GeneralParameters generalParameters, UserParameters userParameters, TimingParameters timingParameters)
            : this(generalParameters, new HitParameters(HitType.Timing), userParameters, timingParameters)
        { }
        /// <summary>
        /// Lets a caller pass its own HitParameters, for example to set NonInteractionHit, instead
        /// of the default Timing hit.
        /// </summary>
        public UserTimeTrackingData(GeneralParameters generalParameters, HitParameters hitParameters, UserParameters userParameters, TimingParameters timingParameters)
            : base(generalParameters, hitParameters, userParameters)
        {
            // Null timing data throws; there is no optional form.
            if (null == timingParameters)
                throw new ArgumentNullException("timingParameters");

            TimingParameters = timingParameters;
        }

        protected override string ProducePlainPayloadData()
        {
            var dataCompositor = ProduceDataCompositor();
            dataCompositor.Add(TimingParameters);
            return dataCompositor.ToString();
        }
    }
}
