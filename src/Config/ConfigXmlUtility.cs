/*
 * Reads line item data out of configuration XML. Public helpers take either an XML string or an
 * already parsed element and go through the private getLineItemElems pair. That pair parses a
 * string with XElement.Parse on every call and counts only the root's direct children named
 * lineitem. Null or empty input gives an empty array or zero, while malformed XML or a non-integer
 * id attribute throws. GetCfgLineSeriesId instead searches the whole document and requires a
 * usable seriesid.
 */
using Renlerio.Common.Xml;
using Renlerio.Common.Utility;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Renlerio.Common;

namespace Renlerio.NetSuite.Core.Config
{
    public static class ConfigXmlUtility
    {
        /// <summary>
        /// Example: a root with two child lineitem elements whose id attributes are 3 and 7 yields
        /// [3, 7]; lineitem elements nested deeper are not seen.
        /// </summary>
        public static int[] GetConfigXmlLineItemIds(string configXml)
        {
            return !string.IsNullOrEmpty(configXml)
                ? getLineItemElems(configXml)
                    .Select(id => Int32.Parse(id.GetAttrValue("id")))
                    .ToArray()
                : new int[] { };
        }

        public static System.Collections.Generic.IEnumerable<int> GetConfigLineItemIds(XElement configElem)
        {
            // ToArray runs the parsing now, so a bad id throws here rather than later when the
            // caller enumerates the result.
            return configElem != null
                ? getLineItemElems(configElem)
                  .Select(id=> Int32.Parse(id.GetAttrValue("id")))
                  .ToArray()
                : new int[] { };
        }

        public static int GetLineItemCount(string configXml)
        {
            var lineItemCount = 0;

            if (!string.IsNullOrEmpty(configXml))
            {
                lineItemCount = getLineItemElems(configXml).Count();
            }

            return lineItemCount;
        }

        public static int GetLineItemCount(XElement configElem)
        {
            var lineItemCount = 0;

            if (configElem != null)
            {
                lineItemCount = getLineItemElems(configElem).Count();
            }

            return lineItemCount;
        }

        public static SeriesIdentifier GetCfgLineSeriesId(string cfgLineXml)
        {
            SeriesIdentifier seriesId = SeriesIdentifier.Unspecified;

            var cfgLineXDoc = XDocument.Parse(cfgLineXml);
            // The // path finds the first lineitem anywhere, the root element included, unlike the
            // child-only lookup the other helpers use.
            var cfgLineElem = cfgLineXDoc.XPathSelectElement("//lineitem");

            if (cfgLineElem != null)
            {
                var seriesIdAttrValue = cfgLineElem.GetAttrValue("seriesid", (string)null);
                if (!string.IsNullOrEmpty(seriesIdAttrValue))
                {
                    try
                    {
                        seriesId = new SeriesIdentifier(seriesIdAttrValue);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("Failed to extract SeriesID from configuration line XML:\r\n" 
                            + cfgLineXml.FormatXml(false), "cfgLineXml", ex);
                    }
                }
            }

            // Still Unspecified when there is no lineitem, the seriesid is missing or empty, or
            // the parsed value equals Unspecified. XDocument.Parse runs outside the try, so its
            // exceptions are not wrapped.
            if (seriesId == SeriesIdentifier.Unspecified)
            {
                throw new ArgumentException("Failed to extract SeriesID from configuration line XML:\r\n" 
                    + cfgLineXml.FormatXml(false), "cfgLineXml");
            }

            return seriesId;
        }

        private static System.Collections.Generic.IEnumerable<XElement> getLineItemElems(string configXml)
        {
            return getLineItemElems(XElement.Parse(configXml));
        }

        private static System.Collections.Generic.IEnumerable<XElement> getLineItemElems(XElement configElem)
        {
            return configElem.Elements("lineitem");
        }

        internal static System.Collections.Generic.IEnumerable<string> GetLineItemIds(XElement configElem)
        {
            return getLineItemElems(configElem).Select(lineItem => lineItem.GetAttrValue("id"));
        }
    }
}
