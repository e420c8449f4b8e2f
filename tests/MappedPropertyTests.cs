/*
 * Checks how mapped properties are read from entity-mapping XML stored in the integrator database
 * and how they are written onto records. The constructor stores one workOrder mapping for series
 * BIKES with plain, defaulted, skippable, collection and nested reference entries. The read tests
 * take values from a material element's attributes or from a configuration's hostheader. The write
 * tests push a dictionary of NsMappedProperty onto an NsObject or onto a plain class. TestBase
 * empties the tables first, so each test sees only the mappings it adds.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Renlerio.Common;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.NetSuite.Core.Config;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class MappedPropertyTests : TestBase
    {
        /// <summary>
        /// The mappings are stored under AddMapping's default series "BIKES", and the tests expect
        /// them to be found for this identifier.
        /// </summary>
        private static readonly SeriesIdentifier Bikes = new SeriesIdentifier("3:BIKES");

        public MappedPropertyTests()
        {
            // The ref value "String|77" is expected to split into HostEntityType "String" and
            // InternalId "77". missing='Skip' drops the property when the material lacks the
            // attribute. Maps inside collection and reference elements belong to those child
            // record types, not to the workOrder header.
            Db.AddMapping("workOrder", @"<mappings>
                <map prop='ERP_Memo' target='memo'/>
                <map prop='ERP_Color' target='custbody_color' default='black' ref='String|77'/>
                <map prop='ERP_Finish' target='custbody_finish' missing='Skip'/>
                <map prop='ERP_ItemNo' target='itemId'/>
                <collection type='workOrderItem'><map prop='ERP_Note' target='description'/></collection>
                <reference type='manufacturingRouting'>
                  <reference type='manufacturingRoutingRoutingStep'><map prop='ERP_Crew' target='laborResources' default='2'/></reference>
                </reference>
              </mappings>");
        }

        [Fact]
        public void GetMappedPropertiesFromConfigElement_ReadsTopLevelMappingsFromTheDatabase()
        {
            var props = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(Bikes, material("ERP_Memo='Rush' ERP_ItemNo='X' ERP_Note='n'"), NsRecordType.workOrder);

            // Keys are compared as an ordered sequence. memo comes from the attribute and
            // custbody_color from its default. custbody_finish is skipped as missing. The test
            // also expects neither itemId nor the collection's description to appear here, even
            // though the material carries ERP_ItemNo and ERP_Note.
            Assert.Equal(new[] { "memo", "custbody_color" }, props.Keys);
            // Id is the source attribute name, and HostEntityType stays null when the map has no
            // ref.
            Assert.Equal(("ERP_Memo", "Rush", null), (props["memo"].Id, props["memo"].Value, props["memo"].HostEntityType));
            Assert.Equal(("black", "String", "77"), (props["custbody_color"].Value, props["custbody_color"].HostEntityType, props["custbody_color"].InternalId));
            // A series with no stored mapping gives an empty result rather than an error.
            Assert.Empty(MappedPropertyHelper.GetMappedPropertiesFromConfigElement(new SeriesIdentifier("3:CHAIRS"), material(""), NsRecordType.workOrder));
        }

        [Fact]
        public void GetMappedPropertiesFromConfigElement_ThrowsForAMissingRequiredProperty()
        {
            // missing='Throw' turns an absent attribute into an ArgumentException whose message
            // names the source property.
            Db.AddMapping("inventoryItem", "<mappings><map prop='ERP_Vendor' target='vendorName' missing='Throw'/></mappings>");

            var error = Assert.Throws<ArgumentException>(() => MappedPropertyHelper.GetMappedPropertiesFromConfigElement(Bikes, material(""), NsRecordType.inventoryItem));

            Assert.Equal("Mapped Prop Not Found: ERP_Vendor", error.Message);
        }

        [Fact]
        public void GetMappedPropertiesFromConfigElement_FindsChildEntitiesUnderTheParentsMappings()
        {
            // The trailing record type names the parent whose mapping holds the child.
            // workOrderItem is found in the collection, and manufacturingRoutingRoutingStep two
            // reference levels down. The step gets its default "2" because the material has no
            // ERP_Crew.
            var line = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(Bikes, material("ERP_Note='Fragile'"), NsRecordType.workOrderItem, NsRecordType.workOrder);
            var step = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(Bikes, material(""), NsRecordType.manufacturingRoutingRoutingStep, NsRecordType.workOrder);

            Assert.Equal("Fragile", line["description"].Value);
            Assert.Equal("2", step["laborResources"].Value);
            // Single shows that the child lookups return only the child's own maps and none of the
            // header's.
            Assert.Single(line);
            Assert.Single(step);
        }

        [Fact]
        public void GetHeaderMappedPropertiesFromConfigXml_ReadsHostHeaderValues()
        {
            // Header maps use header= in place of prop=, and the header name serves as both key
            // and source. Terms is skipped because hostheader lacks it, and Channel falls back to
            // its default.
            Db.AddMapping("salesOrder", "<mappings><map header='PONumber' ref='String'/><map header='Terms' missing='Skip'/><map header='Channel' default='web'/></mappings>");
            var config = XElement.Parse("<configuration><hostheader><PONumber>PO-7</PONumber></hostheader><lineitem id='1'/></configuration>");

            var props = MappedPropertyHelper.GetHeaderMappedPropertiesFromConfigXml(Bikes, config, NsRecordType.salesOrder);

            Assert.Equal(new[] { "PONumber", "Channel" }, props.Keys);
            Assert.Equal(("PO-7", "String", "web"), (props["PONumber"].Value, props["PONumber"].HostEntityType, props["Channel"].Value));
            // Passing the last section's element yields PO-2, so the lookup reads the hostheader
            // under the element it is given.
            var sections = XElement.Parse("<configuration><section><hostheader><PONumber>PO-1</PONumber></hostheader></section><section><hostheader><PONumber>PO-2</PONumber></hostheader></section></configuration>");
            Assert.Equal("PO-2", MappedPropertyHelper.GetHeaderMappedPropertiesFromConfigXml(Bikes, sections.Elements().Last(), NsRecordType.salesOrder)["PONumber"].Value);
        }

        [Fact]
        public void SetMappedProperties_WritesStandardAndCustomFields()
        {
            // Standard fields are top-level properties, while custom fields sit in the nested
            // customFieldList. quantitySpecified starts false so the test can see that setting
            // quantity turns it true.
            var record = new NsObject();
            record.Add(new NsProperty(NsPropType.Double, "quantity"));
            record.Add(new NsProperty(NsPropType.Boolean, "quantitySpecified", false));
            var customFields = new NsObject();
            customFields.Add(new NsProperty(NsPropType.NsFieldRef, "custbody_size", new NsFieldValueRef("78", null, typeof(long), 1L, NsPropType.Long)));
            customFields.Add(new NsProperty(NsPropType.NsFieldRef, "custbody_kind", new NsFieldListRef("79", null, new[] { new NsListOrRecordRef("1", null, "", "", "40", "") })));
            record.Add(new NsProperty(NsPropType.NsObject, "customFieldList", customFields));

            // Tuples are (field, hostType, internalId, value). A null host type targets a standard
            // field; a host type targets a custom field. custbody_color is not in the list
            // beforehand and is expected to be added. custbody_size is parsed to 9L, and
            // custbody_kind's value becomes its list's first ValueId.
            MappedPropertyHelper.SetMappedProperties(record, props(("quantity", null, null, "3.5"), ("custbody_color", "String", "77", "red"),
                ("custbody_size", "Long", "78", "9"), ("custbody_kind", "NsFieldRef", "79", "4")), NsVersion.v2016_2);

            Assert.Equal((3.5d, true), (record.GetDouble("quantity"), record.GetBoolean("quantitySpecified")));
            Assert.Equal("red", customFields.GetNsFieldValueRef("custbody_color").Value);
            Assert.Equal(9L, customFields.GetNsFieldValueRef("custbody_size").Value);
            Assert.Equal("4", customFields.GetNsFieldListRef("custbody_kind").List[0].ValueId);
            Assert.True(customFields["custbody_size"].IsChanged);
            // memo is neither a property of the record nor typed as a custom field, so an
            // ApplicationException is expected instead of a new field.
            Assert.Throws<ApplicationException>(() => MappedPropertyHelper.SetMappedProperties(record, props(("memo", null, null, "x")), NsVersion.v2016_2));
        }

        [Fact]
        public void SetMappedProperties_OnAPlainObjectConvertsByReflection()
        {
            var target = new Target();

            // With no version argument the target is an ordinary class. "quantity" is expected to
            // reach Quantity despite the case, the strings to be converted to double and to the
            // enum, and QuantitySpecified to be set.
            MappedPropertyHelper.SetMappedProperties(target, props(("quantity", null, null, "4.25"), ("Kind", null, null, "assemblyItem")));

            Assert.Equal((4.25, true, NsRecordType.assemblyItem), (target.Quantity, target.QuantitySpecified, target.Kind));
            Assert.Throws<ApplicationException>(() => MappedPropertyHelper.SetMappedProperties(target, props(("memo", null, null, "x"))));
        }

        public class Target
        {
            public double Quantity { get; set; }
            public bool QuantitySpecified { get; set; }
            public NsRecordType Kind { get; set; }
        }

        /// <summary>
        /// Wraps the attributes in a material element with id M1 for series "3:BIKES"; an empty
        /// string leaves a material with only the id.
        /// </summary>
        private static ConfigMaterial material(string attributes)
        {
            return new ConfigMaterial(XElement.Parse($"<material id='M1' {attributes}/>"), "3:BIKES");
        }

        /// <summary>
        /// Builds the dictionary the setters take, keyed by field name without regard to case.
        /// </summary>
        private static CaseInsensitiveDictionary<NsMappedProperty> props(params (string field, string hostType, string internalId, string value)[] values)
        {
            var result = new CaseInsensitiveDictionary<NsMappedProperty>();
            foreach (var v in values)
            {
                result.Add(v.field, new NsMappedProperty { FieldName = v.field, HostEntityType = v.hostType, InternalId = v.internalId, Value = v.value });
            }
            return result;
        }
    }
}
