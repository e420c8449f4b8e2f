namespace Renlerio.Common.Xml
{
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    public static class XmlStringExt
    {
        /// <summary>
        /// Indents the XML text for reading, with each attribute on its own line when asked.
        /// </summary>
        public static string FormatXml(this string xml, bool newLineOnAttributes)
        {
            var settings = new XmlWriterSettings { Indent = true, NewLineOnAttributes = newLineOnAttributes, OmitXmlDeclaration = true };
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, settings))
            {
                XDocument.Parse(xml).Save(writer);
            }

            return text.ToString();
        }
    }
}
