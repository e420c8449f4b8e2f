/*
 * Parses a whole configuration XML string once and hands out a ConfigLine per line item id,
 * building each line lazily on first request and caching it for later lookups.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigEntity
    {
        private readonly string _configXml;
        private readonly XElement _configElem;
        private readonly IEnumerable<int> _lineItemIds;

        public string ConfigXml { get { return _configXml; } }
        public XElement ConfigElem { get { return _configElem; } }
        public IEnumerable<int> LineItemIds { get { return _lineItemIds; } }

        private readonly Dictionary<int, ConfigLine> _lineItems = new Dictionary<int, ConfigLine>();

        public ConfigEntity(string configXml)
        {
            _configXml = configXml;
            _configElem = XElement.Parse(_configXml);
            // The id list is computed at construction, independently of the lazy line cache.
            _lineItemIds = ConfigXmlUtility.GetConfigLineItemIds(_configElem);
        }

        public ConfigLine this[int lineItemId]
        {
            get
            {
                ConfigLine lineItem = null;

                _lineItems.TryGetValue(lineItemId, out lineItem);

                if (lineItem == null)
                {
                    lineItem = generateConfigEntityLine(lineItemId);
                    if (lineItem != null)
                        _lineItems.Add(lineItemId, lineItem);
                }

                return lineItem;
            }
        }

        private ConfigLine generateConfigEntityLine(int lineItemId)
        {
            if (_configElem == null) return null;
            // Ids are compared as invariant-culture text, so id 12 matches only the attribute
            // value "12"; the first matching lineitem is taken.
            var lineItemElem = _configElem.Elements("lineitem").FirstOrDefault(x => x.Attribute("id") != null && x.Attribute("id").Value == lineItemId.ToString(CultureInfo.InvariantCulture));
            // With no match the element is null, which yields a ConfigLine with default fields
            // that the indexer still caches; top-level lines get an empty parent number.
            var lineItem = new ConfigLine(lineItemElem, "");
            return lineItem;
        }

    }
}
