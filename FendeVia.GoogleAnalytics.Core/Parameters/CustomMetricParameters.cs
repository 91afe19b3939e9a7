/*
 * Mirrors the dimension map for numeric metrics: byte indices map to unsigned counts, rendered as
 * cm-prefixed pairs joined by ampersands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class CustomMetricParameters
    {
        public IDictionary<byte, uint> MetricsData { get; private set; }

        public CustomMetricParameters()
        {
            MetricsData = new Dictionary<byte, uint>();
        }
        public CustomMetricParameters(IDictionary<byte, uint> metricsData)
        {
            if (null == metricsData)
                throw new ArgumentNullException("metricsData");

            MetricsData = metricsData;
        }

        public override string ToString()
        {
            if (0 == MetricsData.Count)
                return string.Empty;

            var builder = new StringBuilder();

            foreach (var oneData in MetricsData)
            {
                // Values are unsigned integers, so no escaping is applied; index 4 with value 10
                // gives cm4=10&.
                builder.AppendFormat("cm{0}={1}&", oneData.Key, oneData.Value);
            }
            // Removes the final ampersand; an empty map already returned above, so Length is never
            // zero here.
            builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }
    }
}
