/*
 * True only for Nullable<T> whose T is an enum; plain enums and other types give false.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core
{
    public static class EnumExtensions
    {
        public static bool IsNullableEnum(this Type t)
        {
            Type u = Nullable.GetUnderlyingType(t);
            return (u != null) && u.IsEnum;
        }
    }
}
