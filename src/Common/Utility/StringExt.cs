namespace Renlerio.Common.Utility
{
    using System;
    using System.Globalization;

    public static class StringExt
    {
        /// <summary>
        /// Compares without regard to case; two nulls are equal, and null never equals a string.
        /// </summary>
        public static bool AreEqual(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Converts text to the given type: enums by name, nullable types through their underlying
        /// type, and everything else with the invariant culture. Null stays null.
        /// </summary>
        public static object ConvertStringToType(this string value, Type type)
        {
            if (value == null || type == typeof(string) || type == typeof(object))
            {
                return value;
            }

            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            if (targetType.IsEnum)
            {
                return Enum.Parse(targetType, value, true);
            }

            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
    }
}
