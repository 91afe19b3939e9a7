/*
 * Identifies who sent the hit: a required client id fixed at construction and an optional user id
 * that can be set later.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class UserParameters : ParametersBase
    {
        [PayloadDataKey("cid", isRequried: true)]
        public string ClientId { get; private set; }
        [PayloadDataKey("uid", isRequried: false)]
        public string UserId { get; set; }

        public UserParameters(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
                throw new ArgumentNullException("clientId");

            ClientId = clientId;
        }
    }
}
