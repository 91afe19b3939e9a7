/*
 * Holds one user timing measurement: category, variable and time are required and fixed by the
 * constructor, with an optional label; the remaining nullable longs hold optional page-load and
 * network phase timings.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class TimingParameters : ParametersBase
    {
        [PayloadDataKey("utc", isRequried: true)]
        public string UserTimingCategory { get; private set; }
        [PayloadDataKey("utv", isRequried: true)]
        public string UserTimingVariable { get; private set; }
        /// <summary>
        /// A plain long, unlike the nullable timing fields below, so it always has a value, zero if
        /// the caller passes zero.
        /// </summary>
        [PayloadDataKey("utt", isRequried: true)]
        public long UserTimingTime { get; private set; }
        [PayloadDataKey("utl", isRequried: false)]
        public string UserTimingLabel { get; set; }
        /// <summary>
        /// Each of these stays null unless assigned, which keeps an unset timing distinct from a
        /// measured zero.
        /// </summary>
        [PayloadDataKey("plt", isRequried: false)]
        public long? PageLoadTime { get; set; }
        [PayloadDataKey("dns", isRequried: false)]
        public long? DnsTime { get; set; }
        [PayloadDataKey("pdt", isRequried: false)]
        public long? PageDownloadTime { get; set; }
        [PayloadDataKey("rrt", isRequried: false)]
        public long? RedirectResponseTime { get; set; }
        [PayloadDataKey("tcp", isRequried: false)]
        public long? TcpConnectTime { get; set; }
        [PayloadDataKey("srt", isRequried: false)]
        public long? ServerResponseTime { get; set; }
        [PayloadDataKey("dit", isRequried: false)]
        public long? DomInteractiveTime { get; set; }
        [PayloadDataKey("clt", isRequried: false)]
        public long? ContentLoadTime { get; set; }

        /// <summary>
        /// Only the two strings are checked for null or empty; userTimingTime is accepted as given,
        /// including zero or negative values.
        /// </summary>
        public TimingParameters(string userTimingCategory, string userTimingVariable, long userTimingTime)
        {
            if (string.IsNullOrEmpty(userTimingCategory))
                throw new ArgumentNullException("userTimingCategory");
            if (string.IsNullOrEmpty(userTimingVariable))
                throw new ArgumentNullException("userTimingVariable");

            UserTimingCategory = userTimingCategory;
            UserTimingVariable = userTimingVariable;
            UserTimingTime = userTimingTime;
        }
    }
}
