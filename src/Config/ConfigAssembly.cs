/*
 * Wraps an assembly element from configuration XML as a tree. The constructor reads the element's
 * attributes and properties, then recursively builds child assemblies, materials and operations
 * from its direct children, passing its series id down to each. All values are fixed at
 * construction and read through getters. The three lists are handed out directly, so callers see
 * and share the same list objects.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Renlerio.Common.Utility;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigAssembly : ConfigElement
    {
        private readonly XElement _assemblyElem;
        private readonly string _assemblyXml;

        private readonly string _rid;
        private readonly decimal _quantity;
        private readonly int _configLineNo;
        private readonly string _assemblyId;
        private readonly string _assemblyName;
        private readonly string _seriesId;

        private readonly List<ConfigAssembly>  _subAssemblies = new  List<ConfigAssembly>();
        private readonly List<ConfigMaterial> _materials =  new List<ConfigMaterial>();
        private readonly List<ConfigOperation> _operations = new List<ConfigOperation>();

        public string AssemblyName { get { return _assemblyName; } }
        public string SeriesId { get { return _seriesId; } }
        public string AssemblyId { get { return _assemblyId; } }
        public string AssemblyXml { get { return _assemblyXml; } }
        public decimal Quantity { get { return _quantity; } }
        public int ConfigLineNo { get { return _configLineNo; } }
        public string Rid { get { return _rid; } }
        public XElement AssemblyElem { get { return _assemblyElem; } }
        public List<ConfigAssembly> SubAssemblies { get { return _subAssemblies; } }
        public List<ConfigMaterial> Materials { get { return _materials; } }
        public List<ConfigOperation> Operations { get { return _operations; } }


        public ConfigAssembly(string rid, int configLineNo, XElement assemblyElem, string seriesId = null)
        {
            // An explicit rid wins; otherwise the element's own rid attribute is used, so nested
            // assemblies, which are built with a null rid, take theirs from the XML.
            _rid = rid ?? (assemblyElem != null ? assemblyElem.GetAttrValue("rid") : null);
            _configLineNo = configLineNo;
            _assemblyElem = assemblyElem;
            if (_assemblyElem != null)
            {
                _assemblyXml = _assemblyElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                _assemblyId = assemblyElem.GetAttrValue("id");
                // A seriesid on this element overrides the inherited one; e.g. a parent with
                // seriesid S1 and a child without the attribute gives the child S1.
                _seriesId = assemblyElem.GetAttrValue("seriesid", seriesId);
                _assemblyName = assemblyElem.GetAttrValue("name");
                // Quantity defaults to 0 when qty is absent and is parsed with invariant culture,
                // so "2.5" means two and a half on any machine; non-numeric text throws.
                _quantity = decimal.Parse(assemblyElem.GetAttrValue("qty", "0"), System.Globalization.CultureInfo.InvariantCulture);
                // Properties are never null once an element is given, so the base indexer can look
                // names up.
                _properties = assemblyElem.GetXmlProperties() ?? new CaseInsensitiveDictionary<string>();

                // Only direct children are read here; deeper levels come from the recursive
                // constructor calls.
                foreach (var subAssemblyElem in assemblyElem.Elements("assembly"))
                {
                    var subAssembly = new ConfigAssembly(null, configLineNo, subAssemblyElem, _seriesId);
                    _subAssemblies.Add(subAssembly);
                }

                foreach (var materialElem in assemblyElem.Elements("material"))
                {
                    _materials.Add(new ConfigMaterial(materialElem, _seriesId));
                }

                foreach (var operationElem in assemblyElem.Elements("operation"))
                {
                    _operations.Add(new ConfigOperation(operationElem));
                }

            }

        }


    }
}
