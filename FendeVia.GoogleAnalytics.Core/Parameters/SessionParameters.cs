/*
 * Optional session control plus IP and user agent overrides; SessionControl is a nullable
 * SessionState left null unless set.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class SessionParameters : ParametersBase
    {
        [PayloadDataKey("sc", isRequried: false, isValueBasedEnum: false)] 
        public SessionState? SessionControl { get; set; }
        [PayloadDataKey("uip", isRequried: false)]
        public string IpOverride { get; set; }
        [PayloadDataKey("ua", isRequried: false)]
        public string UserAgentOverride { get; set; }
    }
}
