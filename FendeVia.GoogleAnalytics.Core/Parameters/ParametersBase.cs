/*
 * Empty abstract root that most parameter groups derive from; it adds no state.
 */
namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    public abstract class ParametersBase
    {
        protected ParametersBase()
        {
        }
    }
}
