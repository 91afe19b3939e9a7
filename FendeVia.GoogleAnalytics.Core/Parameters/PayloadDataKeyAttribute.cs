/*
 * Tags a property with its payload key name plus required and value-based-enum flags; only one is
 * allowed per property, and a null or empty name throws.
 */
using System;

namespace FendeVia.GoogleAnalytics.Core.Parameters
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class PayloadDataKeyAttribute : Attribute
    {
        public string Name { get; private set; }
        public bool IsRequired { get; private set; }
        public bool IsValueBasedEnum { get; private set; }

        /// <summary>
        /// Both flags default to false when omitted.
        /// </summary>
        public PayloadDataKeyAttribute(string name, bool isRequried = false, bool isValueBasedEnum = false)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            Name = name;
            IsRequired = isRequried;
            IsValueBasedEnum = isValueBasedEnum;
        }
    }
}
