/*
 * Wraps an operation element of a BOM assembly, reading its id, name, quantity and properties once
 * at construction; WorkOrderInfo turns each one into a routing step.
 */
using System.Xml.Linq;
using Renlerio.Common.Utility;

namespace Renlerio.NetSuite.Core.Config
{
    public class ConfigOperation : ConfigElement
    {
        private readonly XElement _operationElem;
        private readonly string _operationXml;

        private readonly decimal _quantity;
        private readonly string _operationId;
        private readonly string _operationName;

        public string OperationName { get { return _operationName; } }
        public string OperationId { get { return _operationId; } }
        public string OperationXml { get { return _operationXml; } }
        public XElement OperationElem { get { return _operationElem; } }
        public decimal Quantity { get { return _quantity; } }

        public ConfigOperation(XElement operationElem)
        {
            _operationElem = operationElem;
            // With a null element all fields stay at their defaults.
            if (_operationElem != null)
            {
                _operationXml = _operationElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                _operationId = _operationElem.GetAttrValue("id");
                _operationName = _operationElem.GetAttrValue("name");
                // qty defaults to 0 and is parsed with invariant culture; non-numeric text throws
                // a FormatException.
                _quantity = decimal.Parse(operationElem.GetAttrValue("qty", "0"), System.Globalization.CultureInfo.InvariantCulture);
                _properties = operationElem.GetXmlProperties() ?? new CaseInsensitiveDictionary<string>();
            }
        }

    }
}
