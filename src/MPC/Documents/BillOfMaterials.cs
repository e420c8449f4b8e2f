namespace Renlerio.MPC.Common.Documents
{
    using System.Xml.Linq;

    /// <summary>
    /// Reads the bill of materials of a configured line item.
    /// </summary>
    public static class BillOfMaterials
    {
        /// <summary>
        /// Gets the line's "bom" child as XML, whose children are the assembly elements, or null
        /// when the line has none.
        /// </summary>
        public static string GetXml(string lineItemXml)
        {
            var bomElem = XElement.Parse(lineItemXml).Element("bom");
            return bomElem?.ToString(SaveOptions.DisableFormatting);
        }
    }
}
