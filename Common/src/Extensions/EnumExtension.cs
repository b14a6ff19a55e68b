/*
 * Reads a Description or Value attribute from the enum member that matches a value, and returns
 * null when there is none.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Common.Extensions
{
    public static class EnumExtension
    {
        public static string GetDescription(this Enum value)
            => value.GetAttribute<DescriptionAttribute>()?.Description;

        public static string GetValue(this Enum value)
            => value.GetAttribute<ValueAttribute>()?.Value;

        /// <summary>
        /// The member is found by its ToString name, so an undefined number or an unnamed flag
        /// combination such as "A, B" matches no member and gives null.
        /// </summary>
        private static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            var info = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return info?.GetCustomAttribute<T>();
        }
    }
}
