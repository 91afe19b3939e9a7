/*
 * Holds the three required social values, network, action and target, all set only through the
 * constructor and readable afterward but not changeable.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class SocialInteractionsParameters : ParametersBase
    {
        [PayloadDataKey("sn", isRequried: true)]
        public string SocialNetwork { get; private set; }
        [PayloadDataKey("sa", isRequried: true)]
        public string SocialAction { get; private set; }
        [PayloadDataKey("st", isRequried: true)]
        public string SocialActionTarget { get; private set; }

        /// <summary>
        /// Validates in parameter order and throws for the first null or empty argument, naming
        /// that parameter in the exception.
        /// </summary>
        public SocialInteractionsParameters(string socailNetwork, string socialAction, string socialActionTarget)
        {
            if(string.IsNullOrEmpty(socailNetwork))
                throw new ArgumentNullException("socailNetwork");
            if (string.IsNullOrEmpty(socialAction))
                throw new ArgumentNullException("socialAction");
            if (string.IsNullOrEmpty(socialActionTarget))
                throw new ArgumentNullException("socialActionTarget");

            SocialNetwork = socailNetwork;
            SocialAction = socialAction;
            SocialActionTarget = socialActionTarget;
        }
    }
}
