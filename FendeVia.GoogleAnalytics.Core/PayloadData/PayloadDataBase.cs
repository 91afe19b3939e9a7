/*
 * Base for every payload kind: it holds the general, hit and user groups, rejects null for each,
 * and exposes PlainData, which asks the subclass to render the payload on every read.
 */
using FendeVia.GoogleAnalytics.Core.Parameters;
using System;

namespace FendeVia.GoogleAnalytics.Core.PayloadData
{
    public abstract class PayloadDataBase
    {
        public GeneralParameters GeneralParameters { get; private set; }
        public HitParameters HitParameters { get; private set; }
        public UserParameters UserParameters { get; private set; }

        /// <summary>
        /// Not cached; each read calls ProducePlainPayloadData again, so later changes to settable
        /// parameter properties appear in the next result.
        /// </summary>
        public string PlainData { get { return ProducePlainPayloadData(); } }

        public PayloadDataBase(GeneralParameters generalParameters, HitParameters hitParameters, UserParameters userParameters)
        {
            if (null == generalParameters)
                throw new ArgumentNullException("generalParameters");
            if (null == hitParameters)
                throw new ArgumentNullException("hitParameters");
            if (null == userParameters)
                throw new ArgumentNullException("userParameters");

            GeneralParameters = generalParameters;
            HitParameters = hitParameters;
            UserParameters = userParameters;
        }

        protected abstract string ProducePlainPayloadData();

        /// <summary>
        /// Fills a new compositor in the fixed order general, hit, user; subclasses call this first
        /// and append their own group.
        /// </summary>
        protected virtual PayloadDataCompositor ProduceDataCompositor()
        {
            var dataCompositor = new PayloadDataCompositor();

            dataCompositor.Add(GeneralParameters);
            dataCompositor.Add(HitParameters);
            dataCompositor.Add(UserParameters);

            return dataCompositor;
        }
    }
}
