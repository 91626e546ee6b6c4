/*
 * Turns an enum value into display text: the Description attribute text if its member declares
 * one, otherwise the member name from ToString.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace IO
{
    public static class GenericExtensionMethods
    {
        public static string GetDescription(this Enum genericEnum)
        {
            // An undefined or combined flags value has no member with its ToString name, so First
            // throws.
            var descriptionAttributes =
                genericEnum.GetType().GetMember(genericEnum.ToString()).First()
                    .GetCustomAttributes(typeof(DescriptionAttribute), false);

            return descriptionAttributes.Length == 0
                ? genericEnum.ToString()
                : ((DescriptionAttribute)descriptionAttributes.First()).Description;
        }
    }
}
