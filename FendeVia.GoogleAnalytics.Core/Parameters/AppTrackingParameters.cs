/*
 * Holds optional application identity values, each tagged with its payload key through
 * PayloadDataKey and left null until a caller sets it.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class AppTrackingParameters : ParametersBase
    {
        [PayloadDataKey("an", isRequried: false)]
        public string ApplicationName { get; set; }
        [PayloadDataKey("aid", isRequried: false)]
        public string ApplicationId { get; set; }
        [PayloadDataKey("av", isRequried: false)]
        public string ApplicationVersion { get; set; }
        [PayloadDataKey("aiid", isRequried: false)]
        public string ApplicationInstallerId { get; set; }
    }
}
