/*
 * Holds the values added to every payload: protocol version and tracking id are required, while IP
 * anonymizing, queue time and a cache-busting value are optional.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class GeneralParameters : ParametersBase
    {
        //1 for Version 1.
        [PayloadDataKey("v", isRequried: true)]
        public string ProtocolVersion { get; set; }
        //Google Analytics Property ID.
        [PayloadDataKey("tid", isRequried: true)]
        public string TrackingId { get; set; }
        /// <summary>
        /// Marked value-based, as are all BooleanFlag properties here.
        /// </summary>
        [PayloadDataKey("aip", isRequried: false, isValueBasedEnum: true)]
        public BooleanFlag? AnonymizeIp { get; set; }
        [PayloadDataKey("qt", isRequried: false)]
        public long? QueueTime { get; set; }
        [PayloadDataKey("z", isRequried: false)]
        public string CacheBuster { get; set; }

        /// <summary>
        /// Defaults the protocol version to "1", so new GeneralParameters("X") matches new
        /// GeneralParameters("1", "X").
        /// </summary>
        public GeneralParameters(string trackId)
            : this("1", trackId)
        { }
        /// <summary>
        /// Both arguments reject null and empty; the version is validated first.
        /// </summary>
        public GeneralParameters(string protocolVersion, string trackId)
        {
            if (string.IsNullOrEmpty(protocolVersion))
                throw new ArgumentNullException("protocolVersion");
            if (string.IsNullOrEmpty(trackId))
                throw new ArgumentNullException("trackId");

            ProtocolVersion = protocolVersion;
            TrackingId = trackId;
        }
    }
}
