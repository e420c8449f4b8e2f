namespace Renlerio.Common.Utility
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Reads and writes public instance properties by name, without regard to case.
    /// </summary>
    public static class ObjectExt
    {
        private const BindingFlags PropertyFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        /// <summary>
        /// Gets the property's type, or null when the object has no such property.
        /// </summary>
        public static Type GetPropertyValueType(this object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName, PropertyFlags)?.PropertyType;
        }

        /// <summary>
        /// Gets the property's value, or the type's default when the object has no such property.
        /// </summary>
        public static T GetPropertyValue<T>(this object obj, string propertyName)
        {
            var property = obj.GetType().GetProperty(propertyName, PropertyFlags);
            return property != null ? (T)property.GetValue(obj) : default(T);
        }

        /// <summary>
        /// Sets the property's value; throws MissingMemberException when there is no such property.
        /// </summary>
        public static void SetPropertyValue(this object obj, string propertyName, object value)
        {
            var property = obj.GetType().GetProperty(propertyName, PropertyFlags);
            if (property == null)
            {
                throw new MissingMemberException(obj.GetType().FullName, propertyName);
            }

            property.SetValue(obj, value);
        }
    }
}
