/*
 * Builds one configured line item from its XML. It reads identifying attributes, derives a dotted
 * nested line number, extracts and validates a bill of materials, then pairs each option with its
 * matching BOM assembly and recurses into child configurations. The BOM must be set before options
 * are built, because option matching reads it. Child lines get the parent's nested number as a
 * prefix, so the whole tree is built inside the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using Renlerio.Common;
using Renlerio.Common.Utility;

using Renlerio.MPC.Common.Documents;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigLine
    {
        private readonly XElement _lineItemElem;
        private readonly string _lineItemXml;

        private readonly XElement _bomElem;
        private readonly string _bomXml;

        private readonly int _configLineNo;
        private readonly string _modelId;
        private readonly string _seriesId;
        private readonly string _nestedLineNumber;
        private readonly bool _isDraft;
        /// <summary>
        /// Only options under categories whose usage attribute is L become line options.
        /// </summary>
        private const string CategoryXPathFilterForOptions = "@usage='L'";

        private readonly List<ConfigOption> _lineOptions = new List<ConfigOption>();
        private readonly List<ConfigLine> _nestedConfigLines = new List<ConfigLine>(); 

        public int ConfigLineNo { get { return _configLineNo; } }
        public string SeriesId { get { return _seriesId; } }
        public SeriesIdentifier SeriesIdentifier
        {
            get { return new SeriesIdentifier(SeriesId); }
        }
        public string ModelId { get { return _modelId; } }
        public string LineItemXml { get { return _lineItemXml; } }
        public XElement LineItemElem { get { return _lineItemElem; } }
        public string BomXml { get { return _bomXml; } }
        public XElement BomElem { get { return _bomElem; } }
        public IEnumerable<ConfigOption> LineOptions { get { return _lineOptions; } }
        public IEnumerable<ConfigLine> NestedConfigLines {  get { return _nestedConfigLines; } }
        public bool IsDraft { get { return _isDraft; } }
        public string NestedLineNumber { get { return _nestedLineNumber; } }

        public ConfigLine(XElement lineItemElem, string parentNestedLineNumber = "")
        {
            if (lineItemElem != null)
            {
                _lineItemElem = lineItemElem;
                _lineItemXml = lineItemElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                // A missing id becomes 0; a non-numeric id makes Int32.Parse throw.
                var id = lineItemElem.GetAttrValue("id", "0");
                _configLineNo = Int32.Parse(id);
                _modelId = lineItemElem.GetAttrValue("modelid");
                _seriesId = lineItemElem.GetAttrValue("seriesid");
                // The line is a draft only when isdraft compares equal to "1"; an absent attribute
                // counts as not draft.
                _isDraft = lineItemElem.GetAttrValue("isdraft", "0").AreEqual("1");
                if (String.IsNullOrEmpty(parentNestedLineNumber))
                {
                    // Padded to three digits: id 7 gives "007", and a child with id 3 under it
                    // gives "007.003"; ids over 999 keep all their digits.
                    _nestedLineNumber = _configLineNo.ToString("000");
                }
                else
                {
                    _nestedLineNumber = parentNestedLineNumber + "." + _configLineNo.ToString("000");
                }
                var bomXml = BillOfMaterials.GetXml(_lineItemXml);
                if (!String.IsNullOrEmpty(bomXml))
                {
                    var bomElem = XElement.Parse(bomXml);
                    // An invalid BOM is dropped entirely, leaving BomXml and BomElem null, so no
                    // option gets an assembly.
                    if (ValidBomXml(bomElem))
                    {
                        _bomElem = bomElem;
                        _bomXml = bomXml;
                    }
                }
                buildOptions();
                buildNestedConfigLines();
            }
        }

        private void buildNestedConfigLines()
        {
            // Only lineitems under a childconfigs child are nested lines; each one recurses with
            // this line's number as its prefix.
            foreach (var child in _lineItemElem.XPathSelectElements("childconfigs/lineitem").ToList())
            {
                _nestedConfigLines.Add(new ConfigLine(child, this.NestedLineNumber));
            }
        }

        private void buildOptions()
        {
            var optionElems = _lineItemElem.XPathSelectElements("category[" + CategoryXPathFilterForOptions +
                                                                "]/option").ToList();

            List<XElement> assemblyElems = null;
            // Only top-level BOM assemblies are candidates for matching options.
            if (_bomElem != null)
                assemblyElems = _bomElem.Elements("assembly").ToList();

            foreach (var optionElem in optionElems)
            {
                var rid = optionElem.GetAttrValue("rid");
                XElement assemblyElem = null;
                if (assemblyElems != null)
                {
                    foreach (var assembly in assemblyElems)
                    {
                        var subRid = assembly.GetAttrValue("rid");
                        // The first assembly whose rid matches the option's rid wins; unmatched
                        // options keep a null assembly.
                        if (rid.AreEqual(subRid))
                        {
                            assemblyElem = assembly;
                            break;
                        }
                    }
                }

                _lineOptions.Add(new ConfigOption(_seriesId, rid, _configLineNo, optionElem, assemblyElem));
            }



        }

        /// <summary>
        /// Scans every assembly at any depth and logs each non-empty error attribute rather than
        /// stopping at the first, so all problems reach the diagnostic log.
        /// </summary>
        public bool ValidBomXml(XElement bomElem)
        {
            var valid = true;
            foreach (var assemblyElem in bomElem.Descendants("assembly"))
            {
                var error = assemblyElem.GetAttrValue("error");
                if (!String.IsNullOrEmpty(error))
                {
                    Log.WriteDiagIf(Log.DiagnosticFlag.Console, "Error found in BOM XML: " + error);
                    valid = false;
                }
            }
            return valid;
        }

    }
}
