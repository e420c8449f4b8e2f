/*
 * Base for configuration elements, giving case-insensitive property lookup where a missing name
 * yields null instead of throwing; subclasses fill _properties.
 */
using Renlerio.Common.Utility;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigElement
    {
        protected CaseInsensitiveDictionary<string> _properties;
        public CaseInsensitiveDictionary<string> Properties { get { return _properties; } }

        public string this[string propertyName]
        {
            get
            {
                string value;
                if (Properties.TryGetValue(propertyName, out value))
                    return value;
                return null;
            }
        }
    }
}
