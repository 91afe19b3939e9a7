/*
 * Keeps a byte-indexed map of dimension values and renders it through ToString as an
 * ampersand-joined query fragment, escaping each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class CustomDimensionParameters : ParametersBase
    {
        public IDictionary<byte, string> DimensionData { get; private set; }

        public CustomDimensionParameters()
        {
            DimensionData = new Dictionary<byte, string>();
        }
        /// <summary>
        /// Stores the caller's dictionary reference itself, so later changes to that dictionary
        /// show up in ToString.
        /// </summary>
        public CustomDimensionParameters(IDictionary<byte, string> dimensionData)
        {
            if (null == dimensionData)
                throw new ArgumentNullException("dimensionData");

            DimensionData = dimensionData;
        }

        public override string ToString()
        {
            if (0 == DimensionData.Count)
                return string.Empty;

            var builder = new StringBuilder();

            foreach (var oneData in DimensionData)
            {
                // Each entry becomes cd plus its index and the escaped value, e.g. index 3 with
                // value "x y" gives "cd3=x%20y&".
                builder.AppendFormat("cd{0}={1}&", oneData.Key, Uri.EscapeDataString(oneData.Value ?? string.Empty));
            }
            // Drops the trailing ampersand left by the loop, so {1:"a", 2:"b"} yields cd1=a&cd2=b;
            // the empty check above means the builder is never empty here.
            builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }
    }
}
