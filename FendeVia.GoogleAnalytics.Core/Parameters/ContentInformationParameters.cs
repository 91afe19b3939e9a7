/*
 * Holds document and screen details for a hit; only ScreenName is marked required, and it can be
 * set only through the one-argument constructor.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class ContentInformationParameters : ParametersBase
    {
        [PayloadDataKey("dl", isRequried: false)]
        public string DocumentLocationUrl { get; set; }
        [PayloadDataKey("dh", isRequried: false)]
        public string DocumentHostName { get; set; }
        [PayloadDataKey("dp", isRequried: false)]
        public string DocumentPath { get; set; }
        [PayloadDataKey("dt", isRequried: false)]
        public string DocumentTitle { get; set; }
        [PayloadDataKey("cd", isRequried: true)]
        public string ScreenName { get; private set; }

        [PayloadDataKey("linkid", isRequried: false)]
        public string LinkId { get; set; }

        public ContentInformationParameters()
        {
        }
        /// <summary>
        /// Rejects both null and empty screen names; the parameterless constructor skips this check
        /// and leaves ScreenName null.
        /// </summary>
        public ContentInformationParameters(string screenName)
        {
            if (string.IsNullOrEmpty(screenName))
                throw new ArgumentNullException("screenName");
            ScreenName = screenName;
        }
    }
}
