/*
 * Holds an optional exception description and a nullable fatal flag, which uses BooleanFlag and is
 * marked as a value-based enum.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public sealed class ExceptionsParameters : ParametersBase
    {
        [PayloadDataKey("exd", isRequried: false)]
        public string Description { get; set; }
        [PayloadDataKey("exf", isRequried: false, isValueBasedEnum:true)]
        public BooleanFlag? IsFatal { get; set; }

        public ExceptionsParameters()
        {
        }
    }
}
