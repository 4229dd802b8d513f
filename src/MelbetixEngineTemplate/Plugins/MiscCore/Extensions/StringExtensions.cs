/*
 * Converts a string to an enum member of T by case-insensitive name. Unmatched or null input
 * returns default(T), the enum's zero value.
 */
using System;

namespace Melbetix.Core.Extensions
{
    public static class StringExtensions
    {
        public static T ToEnum<T>(this string str)
        {
            string[] names = Enum.GetNames(typeof(T));
            
            foreach (var eachName in names)
            {
                if (eachName.Equals(str, StringComparison.OrdinalIgnoreCase))
                {
                    return (T)Enum.Parse(typeof(T), str, true);
                }
            }
            
            return default(T);
        }
    }
}
