/*
 * A generic wrapper over MethodInfo.CreateDelegate that returns the delegate already cast to
 * TDelegate, optionally bound to target.
 */
using System.Reflection;

namespace FendeVia.GoogleAnalytics.Core
{
    static class ReflectionExtensions
    {
        public static TDelegate CreateDelegate<TDelegate>(this MethodInfo mi, object target = null)
        {
            return (TDelegate)(object)mi.CreateDelegate(typeof(TDelegate), target);
        }
    }
}
