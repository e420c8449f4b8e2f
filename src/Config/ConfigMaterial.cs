/*
 * Wraps a material element of a BOM assembly, reading its id, name, quantity and properties once
 * at construction and keeping the series id passed by the owning assembly.
 */
using System.Xml.Linq;
using Renlerio.Common.Utility;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigMaterial : ConfigElement
    {
        private readonly XElement _materialElem;
        private readonly string _materialXml;

        private readonly decimal _quantity;
        private readonly string _materialId;
        private readonly string _materialName;
        private readonly string _seriesId;

        public string SeriesId { get { return _seriesId; } }
        public string MaterialName { get { return _materialName; } }
        public string MaterialId { get {  return _materialId; } }
        public string MaterialXml { get { return _materialXml; } }
        public XElement MaterialElem { get { return _materialElem; } }
        public decimal Quantity { get { return _quantity; } }

        public ConfigMaterial(XElement materialElem, string seriesId)
        {
            _materialElem = materialElem;
            // A null element leaves every field at its default, including a null property
            // dictionary.
            if (_materialElem != null)
            {
                _seriesId = seriesId;
                _materialXml = _materialElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                _materialId = materialElem.GetAttrValue("id");
                _materialName = materialElem.GetAttrValue("name");
                // A missing qty reads as 0; the text is parsed with invariant culture, so "1.5"
                // works in any locale.
                _quantity = decimal.Parse(materialElem.GetAttrValue("qty", "0"), System.Globalization.CultureInfo.InvariantCulture);
                _properties = materialElem.GetXmlProperties() ?? new CaseInsensitiveDictionary<string>();
            }
        }

    }

}
