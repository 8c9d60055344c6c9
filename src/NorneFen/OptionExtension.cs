/*
 * Returns an option's value as text, empty when the option or its value is null.
 */
using UnityEngine;

namespace NorneFen
{
    static public class OptionExtension
    {
        static public string ToStringValue(this IOption option)
        {
            if (option == null || option.optionValue == null) return string.Empty;
            return option.optionValue.ToString();
        }
    }
}
