namespace Renlerio.NetSuite.Core
{
    using System;
    using System.Globalization;

    public static class NsExtensions
    {
        /// <summary>
        /// Converts text to the value kind's type, with the invariant culture: DateTime, Boolean,
        /// Double and Long to those types, a record reference to an NsRecordRef with that internal
        /// id, and String, Enum, NsFieldRef and Unknown stay text. Null, text that does not convert,
        /// and the kinds that text cannot hold give null.
        /// </summary>
        public static object ConvertStringToNsPropType(this string value, NsPropType propType)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                switch (propType)
                {
                    case NsPropType.DateTime:
                        return DateTime.Parse(value, CultureInfo.InvariantCulture);
                    case NsPropType.Boolean:
                        return bool.Parse(value);
                    case NsPropType.Double:
                        return double.Parse(value, CultureInfo.InvariantCulture);
                    case NsPropType.Long:
                        return long.Parse(value, CultureInfo.InvariantCulture);
                    case NsPropType.NsRecordRef:
                        return new NsRecordRef(NsRecordType.account, value);
                    case NsPropType.NsMultiFieldRef:
                    case NsPropType.NsObject:
                        return null;
                    default:
                        return value;
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses a record type name without regard to case; null, empty or unknown names give the
        /// default.
        /// </summary>
        public static NsRecordType GetNsRecordType(this string value, NsRecordType defaultType)
        {
            NsRecordType recordType;
            if (Enum.TryParse(value, true, out recordType) && Enum.IsDefined(typeof(NsRecordType), recordType))
            {
                return recordType;
            }

            return defaultType;
        }
    }
}
