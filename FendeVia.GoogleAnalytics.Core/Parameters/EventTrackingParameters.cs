/*
 * Captures one event: category and action are required and set only through the constructor, while
 * the label and a nullable numeric value are optional.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class EventTrackingParameters : ParametersBase
    {
        [PayloadDataKey("ec", isRequried: true)]
        public string Category { get; private set; }
        [PayloadDataKey("ea", isRequried: true)]
        public string Action { get; private set; }
        [PayloadDataKey("el", isRequried: false)]
        public string Label { get; set; }
        [PayloadDataKey("ev", isRequried: false)]
        public long? Value { get; set; }

        /// <summary>
        /// Category is checked before action, so when both are empty the exception names category.
        /// </summary>
        public EventTrackingParameters(string category, string action)
        {
            if(string.IsNullOrEmpty(category))
                throw new ArgumentNullException("category");
            if(string.IsNullOrEmpty(action))
                throw new ArgumentNullException("action");

            Category = category;
            Action = action;
        }
    }
}
