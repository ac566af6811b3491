/*
 * String helpers: replacing only the first ordinal match, and a substring test with culture-aware
 * comparison options.
 */
using System;
using System.Globalization;

namespace CustomersCanvas.Core.ExtensionMethods
{
    public static  class StringExtensionMethods
    {
        public static string ReplaceFirst(this string source, string oldValue, string newValue)
        {   
            if (string.IsNullOrEmpty(source))
                return source;

            if (string.IsNullOrEmpty(oldValue))
                return source;

            var index = source.IndexOf(oldValue, StringComparison.Ordinal);

            if (index < 0)
                return source;

            // Example: "a-b-c".ReplaceFirst("-", "+") finds index 1 and returns "a" + "+" + "b-c",
            // which is "a+b-c".
            return source.Substring(0, index) + newValue + source.Substring(index + oldValue.Length);
        }

        public static bool Contains(this string source, string subString, CompareOptions compareOptions, CultureInfo culture = null)
        {
            // With no culture given, the invariant culture is used, so options such as IgnoreCase
            // don't vary with the thread's culture.
            if(culture == null)
                culture = CultureInfo.InvariantCulture;

            return culture.CompareInfo.IndexOf(source, subString, compareOptions) >= 0;
        }
    }
}
