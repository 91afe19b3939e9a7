/*
 * Turns a list of parameter objects into the query-string text of one hit and into a key-to-value
 * dictionary of the same data. Ordinary parameter objects are read by reflection: each public
 * property marked with PayloadDataKeyAttribute whose value is not null becomes key=escaped value.
 * Enums become numbers or lowercase names as the attribute says, and the z key is held back and
 * written last. Custom dimension and metric objects write their own text. Results are cached and
 * rebuilt only after Add, Remove or RemoveAt, so changes made inside a parameter object already in
 * the list stay unseen until the list changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace FendeVia.GoogleAnalytics.Core
{
    /// <summary>
    /// Payload data compositor class for PayloadData objects.
    /// </summary>
    public class PayloadDataCompositor
    {
        /// <summary>
        /// Theh list contains the set of parameters with HitParameters.
        /// </summary>
        private IList<ParametersBase> _parameterList;

        /// <summary>
        /// The dictionary saving the payload data.
        /// </summary>
        private Dictionary<string, string> _payloadDataDictionary;

        /// <summary>
        /// The plain payload data(plain txt)
        /// </summary>
        private string _plainPayloadData;

        /// <summary>
        /// The flag describing the status whether the payload data is changed.
        /// </summary>
        private bool _isDirtyData;

        /// <summary>
        /// The dictionary holding the payload data as key-value pairs.
        /// </summary>
        public IReadOnlyDictionary<string, string> PayloadDataDictionary
        {
            get
            {
                // Rebuilds first if the list changed. The cast returns the live dictionary, which
                // the next rebuild clears and refills.
                GeneratePayloadData();

                return _payloadDataDictionary as IReadOnlyDictionary<string, string>;
            }
        }

        public string this[string payloadDataKey]
        {
            get
            {
                GeneratePayloadData();

                var payloadData = string.Empty;
                // On a miss, TryGetValue writes the default into the out variable, so an unknown
                // key returns null, not the empty string set above.
                _payloadDataDictionary.TryGetValue(payloadDataKey, out payloadData);
                return payloadData;
            }
        }

        public PayloadDataCompositor()
        {
            // Nothing has been generated yet, so ToString before any Add returns null rather than
            // an empty string.
            _isDirtyData = false;
            _parameterList = new List<ParametersBase>();
            _payloadDataDictionary = new Dictionary<string, string>();
        }

        public void Add(ParametersBase parameters)
        {
            _parameterList.Add(parameters);
            // Every Add marks the cache stale, even when the same object is already in the list.
            // Duplicates are kept and read twice, and the repeated keys then make the rebuild
            // throw.
            _isDirtyData = true;
        }

        public bool Remove(ParametersBase parameters)
        {
            var removed = _parameterList.Remove(parameters);
            // Only a successful removal marks the data dirty; removing an object that is not in
            // the list leaves the cache valid.
            _isDirtyData = _isDirtyData || removed;
            return removed;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= _parameterList.Count)
            {
                // An index outside 0 to Count-1 throws IndexOutOfRangeException before the list is
                // touched.
                throw new IndexOutOfRangeException("index");
            }

            _parameterList.RemoveAt(index);
            _isDirtyData = true;
        }

        public override string ToString()
        {
            // Returns the cached text and rebuilds it only when dirty; after a rebuild that finds
            // no keyed values it is the empty string.
            GeneratePayloadData();
            return _plainPayloadData;
        }

        /// <summary>
        /// Builds the text from any parameter sequence without state, using the same order, enum
        /// and z rules as GeneratePayloadDataCore. It keeps no dictionary or cache, so a duplicate
        /// key is written twice instead of throwing.
        /// </summary>
        public static string GeneratePlainPayloadData(IEnumerable<ParametersBase> parametersList)
        {
            string zParamString = string.Empty;

            StringBuilder payloadBuilder = new StringBuilder();
            foreach (var parameterPart in parametersList)
            {
                // Only these exact types format themselves; a subclass of either is read by
                // reflection like any other parameter object.
                var parameterType = parameterPart.GetType();

                /* Custom dimension parameters/Custom metric parameters processing here - special (self-producing and self-connecting) parameter types. */
                if (parameterType == typeof(CustomDimensionParameters) || parameterType == typeof(CustomMetricParameters))
                {
                    // These types produce their own "key=value" text, values already escaped. It is
                    // appended as returned.
                    payloadBuilder.AppendFormat("{0}&", parameterPart.ToString());
                    continue;
                }
                else
                {
                    /* The other parameter types processing here. */
                    var members = parameterType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    // Properties are visited in the order reflection returns them, and that order
                    // sets the key order in the text; properties without the attribute are
                    // skipped.
                    foreach (var memberInfo in members)
                    {
                        var payloadDataKeyAttribute = memberInfo.GetCustomAttribute<PayloadDataKeyAttribute>();

                        if (payloadDataKeyAttribute != null)
                        {
                            var parameterValue = memberInfo.GetValue(parameterPart);

                            // Null values are left out entirely, so an optional parameter is
                            // absent whenever its property is null.
                            if (parameterValue != null)
                            {
                                var paramValueString = parameterValue.ToString();

                                // Plain and nullable enums are both converted here; a boxed
                                // nullable enum arrives as its underlying enum value.
                                if (memberInfo.PropertyType.IsEnum || memberInfo.PropertyType.IsNullableEnum())
                                {
                                    if (payloadDataKeyAttribute.IsValueBasedEnum)
                                    {
                                        // Parses the name back into the enum and takes
                                        // GetHashCode, which for an int-based enum is its numeric
                                        // value; a member whose value is 3 becomes "3".
                                        var intValue = Enum.Parse(memberInfo.PropertyType.IsNullableEnum() ? Nullable.GetUnderlyingType(memberInfo.PropertyType) : memberInfo.PropertyType, paramValueString);
                                        paramValueString = intValue.GetHashCode().ToString();
                                    }
                                    else
                                    {
                                        // Otherwise the member name is lowercased, so Screenview
                                        // becomes screenview.
                                        paramValueString = paramValueString.ToLowerInvariant();
                                    }
                                }

                                // A z value is held back and written at the very end; if several
                                // appear, the last one seen wins.
                                if (payloadDataKeyAttribute.Name == "z")
                                {
                                    zParamString = paramValueString;
                                    continue;
                                }

                                // Values are escaped with Uri.EscapeDataString, but key names are
                                // written as they are. Every pair ends in '&', and the last one is
                                // trimmed below.
                                payloadBuilder.AppendFormat("{0}={1}&", payloadDataKeyAttribute.Name, Uri.EscapeDataString(paramValueString));
                            }
                        }
                    }
                }
            }

            // An empty z value is dropped. For example, keys v=1 and z=42 give v=1&z=42 wherever z
            // sat among the properties.
            if (!string.IsNullOrEmpty(zParamString))
            {
                payloadBuilder.AppendFormat("z={0}&", Uri.EscapeDataString(zParamString));
            }

            // With nothing appended the result is the empty string; otherwise the single trailing
            // '&' is cut.
            if (payloadBuilder.Length == 0)
            {
                return string.Empty;
            }
            else
            {
                // Remove the last '&'.
                payloadBuilder.Remove(payloadBuilder.Length - 1, 1);

                return payloadBuilder.ToString();
            }
        }

        /// <summary>
        /// Generate the payload data if the data is marked as dirty.
        /// </summary>
        private void GeneratePayloadData()
        {
            // The flag is cleared only after a successful build, so if the core throws, the flag
            // stays set and the next read rebuilds from the start.
            if (_isDirtyData)
            {
                /* Make dirty data be fulfilled. */
                GeneratePayloadDataCore();
                _isDirtyData = false;
            }
        }

        /// <summary>
        /// Generate the payload data: key ~ value key-value pairs
        /// </summary>
        private void GeneratePayloadDataCore()
        {
            // Clear the Payload Data Dictionary.
            _payloadDataDictionary.Clear();
            // Reset first so that an empty parameter list leaves empty text rather than the
            // previous result.
            _plainPayloadData = string.Empty;

            string zParamString = string.Empty;

            // Generate the payload dictionary along with the url.
            StringBuilder payloadBuilder = new StringBuilder();
            foreach (var parameterPart in _parameterList)
            {
                var parameterType = parameterPart.GetType();

                /* Custom dimension parameters/Custom metric parameters processing here - special (self-producing and self-connecting) parameter types. */
                if (parameterType == typeof(CustomDimensionParameters) || parameterType == typeof(CustomMetricParameters))
                {
                    // Custom dimension and metric text goes only into the plain text, never into
                    // the dictionary, so PayloadDataDictionary and the indexer do not show those
                    // keys.
                    payloadBuilder.AppendFormat("{0}&", parameterPart.ToString());
                    continue;
                }
                else
                {
                    /* The other parameter types processing here. */
                    var members = parameterType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                    foreach (var memberInfo in members)
                    {
                        var payloadDataKeyAttribute = memberInfo.GetCustomAttribute<PayloadDataKeyAttribute>();

                        if (payloadDataKeyAttribute != null)
                        {
                            var parameterValue = memberInfo.GetValue(parameterPart);

                            if (parameterValue != null)
                            {
                                var paramValueString = parameterValue.ToString();

                                if (memberInfo.PropertyType.IsEnum || memberInfo.PropertyType.IsNullableEnum())
                                {
                                    if (payloadDataKeyAttribute.IsValueBasedEnum)
                                    {
                                        var intValue = Enum.Parse(memberInfo.PropertyType.IsNullableEnum() ? Nullable.GetUnderlyingType(memberInfo.PropertyType) : memberInfo.PropertyType, paramValueString);
                                        paramValueString = intValue.GetHashCode().ToString();
                                    }
                                    else
                                    {
                                        paramValueString = paramValueString.ToLowerInvariant();
                                    }
                                }

                                // Other keys go into the dictionary with Add. Two properties with
                                // the same key name, across all added objects, therefore throw
                                // ArgumentException and stop the build, while a repeated z only
                                // replaces the earlier value.
                                if (payloadDataKeyAttribute.Name == "z")
                                {
                                    zParamString = paramValueString;
                                    continue;
                                }

                                // Add to the dictionary
                                _payloadDataDictionary.Add(payloadDataKeyAttribute.Name, paramValueString);
                                // The dictionary stores raw values; only the plain text is
                                // escaped.
                                payloadBuilder.AppendFormat("{0}={1}&", payloadDataKeyAttribute.Name, Uri.EscapeDataString(paramValueString));
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(zParamString))
            {
                _payloadDataDictionary.Add("z", zParamString);
                payloadBuilder.AppendFormat("z={0}&", Uri.EscapeDataString(zParamString));
            }

            // With nothing keyed, _plainPayloadData stays the empty string set above.
            if (payloadBuilder.Length == 0)
            {
                return;
            }

            // Remove the last '&'.
            payloadBuilder.Remove(payloadBuilder.Length - 1, 1);
            _plainPayloadData = payloadBuilder.ToString();
        }
    }
}
