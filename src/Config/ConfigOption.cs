/*
 * Wraps one selected option of a configured line, reading description, quantity and price from
 * child elements and ERP and CRM overrides from its properties. When the option has a matching BOM
 * assembly element, it also builds a ConfigAssembly tree for it. The Used getters pick a value by
 * precedence, so callers need not check which sources are present.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Renlerio.Common.Utility;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigOption : ConfigElement
    {
        private readonly XElement _optionElem;
        private readonly XElement _bomElem;
        private readonly string _optionXml;
        private readonly string _seriesId;
        private readonly string _bomXml;

        private readonly string _rid;
        private readonly string _optionId;
        private readonly string _optionDesc;
        private readonly string _crmProductDesc;
        private readonly string _runtimeId;
        private readonly string _erpItemNo;
        private readonly int _configLineNo;
        private readonly decimal _quantity;
        private readonly decimal _unitPrice;
        private readonly decimal? _crmPrice;
        private readonly ConfigAssembly _assembly;

        /// <summary>
        /// Precedence is ERP item number, then runtime id, then option id; e.g. with no ERP_ItemNo
        /// and runtimeId R5, the result is R5.
        /// </summary>
        public string UsedOptionId
        {
            get
            {
                if (String.IsNullOrEmpty(ErpItemNo))
                {
                    if (String.IsNullOrEmpty(RuntimeId))
                    {
                        return OptionId;
                    }
                    return RuntimeId;
                }
                return ErpItemNo;
            }
        }
        public string OptionId { get { return _optionId; } }
        public string OptionDesc { get { return _optionDesc; } }
        public string RuntimeId { get { return _runtimeId; } }
        public string ErpItemNo { get { return _erpItemNo; } }
        public string CrmProductDesc { get { return _crmProductDesc; } }

        /// <summary>
        /// Precedence is the CRM description, then the option description, then the option id; an
        /// empty description element falls back to the id.
        /// </summary>
        public string UsedOptionDesc
        {
            get
            {
                if (String.IsNullOrEmpty(_crmProductDesc))
                {
                    if (String.IsNullOrEmpty(OptionDesc))
                    {
                        return OptionId;
                    }
                    return OptionDesc;
                }
                return _crmProductDesc;
            }
        }

        public string Rid { get { return _rid; } }
        public string OptionXml { get { return _optionXml; } }
        public XElement OptionElem { get { return _optionElem; } }
        public string BomXml { get { return _bomXml; } }
        public XElement BomElem { get { return _bomElem; } }
        public int ConfigLineNo { get { return _configLineNo; } }
        public decimal Quantity { get { return _quantity; } }
        public ConfigAssembly Assembly { get { return _assembly; } }
        public decimal UnitPrice { get { return _unitPrice; } }
        public decimal? CrmPrice { get { return _crmPrice; } }

        /// <summary>
        /// A CRM_Price property overrides the unit price even when it is 0; e.g. unitprice 10 with
        /// CRM_Price 8 gives 8.
        /// </summary>
        public decimal UsedUnitPrice
        {
            get
            {
                if (_crmPrice != null)
                    return _crmPrice.GetValueOrDefault();
                return _unitPrice;
            }
        }

        public string SeriesId { get { return _seriesId; } }

        public ConfigOption(string seriesId, string rid, int configLineNo, XElement optionElem, XElement bomElem)
        {
            _rid = rid;
            _configLineNo = configLineNo;
            _optionElem = optionElem;
            _bomElem = bomElem;
            _seriesId = seriesId;
            if (_optionElem != null)
            {
                _optionXml = optionElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                _optionId = optionElem.GetAttrValue("id");
                _runtimeId = optionElem.GetAttrValue("runtimeId");
                // Missing description, quantity or unitprice elements give an empty string, 0 and
                // 0; numbers are parsed with invariant culture.
                _optionDesc =  optionElem.Element("description")?.Value  ?? string.Empty ;
                _quantity = decimal.Parse(optionElem.Element("quantity")?.Value ?? "0", CultureInfo.InvariantCulture);
                _unitPrice = decimal.Parse(optionElem.Element("unitprice")?.Value ?? "0", CultureInfo.InvariantCulture);
                _properties = optionElem.GetXmlProperties() ?? new CaseInsensitiveDictionary<string>();
                _erpItemNo = this["ERP_ItemNo"];
                //match spelling of config property exactly or will not get crm desc
                _crmProductDesc = this["CRM_ProductDesc"];
                // An absent or empty CRM_Price leaves CrmPrice null, which is what makes
                // UsedUnitPrice fall back to the unit price.
                var crmPrice = this["CRM_Price"];
                if (!String.IsNullOrEmpty(crmPrice))
                    _crmPrice = decimal.Parse(crmPrice, CultureInfo.InvariantCulture);

                // The rid is passed explicitly, so the assembly's Rid is the option's rid rather
                // than one read from the BOM element.
                if (_bomElem != null)
                    _assembly = new ConfigAssembly(rid, configLineNo, _bomElem);
            }

            // BomXml is set whenever a BOM element is given, even if the option element itself is
            // null.
            if(_bomElem != null)
                _bomXml = bomElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }

}
