namespace Renlerio.Common.Utility
{
    using System.Xml.Linq;

    public static class XElementExt
    {
        /// <summary>
        /// Gets the attribute's value, or the default when the element has no such attribute.
        /// </summary>
        public static string GetAttrValue(this XElement element, string name, string defaultValue = null)
        {
            var attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Gets the element's properties: its attributes, keyed by name without regard to case.
        /// </summary>
        public static CaseInsensitiveDictionary<string> GetXmlProperties(this XElement element)
        {
            var properties = new CaseInsensitiveDictionary<string>();
            foreach (var attribute in element.Attributes())
            {
                properties[attribute.Name.LocalName] = attribute.Value;
            }

            return properties;
        }
    }
}
