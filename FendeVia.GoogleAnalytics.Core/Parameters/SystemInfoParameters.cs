/*
 * Collects optional client environment details as strings, with Java support as the only flag;
 * every property starts null, and only the default constructor exists.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class SystemInfoParameters : ParametersBase
    {
        [PayloadDataKey("sr", isRequried: false)]
        public string ScreenResolution { get; set; }
        [PayloadDataKey("vp", isRequried: false)]
        public string ViewportSize { get; set; }
        [PayloadDataKey("de", isRequried: false)]
        public string DocumentEncoding { get; set; }
        [PayloadDataKey("sd", isRequried: false)]
        public string ScreenColors { get; set; }
        [PayloadDataKey("ul", isRequried: false)]
        public string UserLanguage { get; set; }
        /// <summary>
        /// A nullable BooleanFlag marked value-based, so an unset value stays null rather than
        /// False.
        /// </summary>
        [PayloadDataKey("je", isRequried: false, isValueBasedEnum: true)]
        public BooleanFlag? JavaEnabled { get; set; }
        [PayloadDataKey("fl", isRequried: false)]
        public string FlashVersion { get; set; }

    }
}
