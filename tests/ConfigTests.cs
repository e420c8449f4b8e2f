/*
 * Checks how configuration XML is read. ConfigEntity, indexed by line item id, gives lines with
 * their options, their bill of materials (assemblies, sub-assemblies, materials and operations)
 * and their nested lines. ConfigXmlUtility reads the ids, the count and the series of the
 * top-level lineitem elements. One test switches the thread culture to German to show that numbers
 * written with a decimal point still parse. It restores the culture in a finally block so later
 * tests on the same thread are not affected. Inputs are the shared Samples.ConfigXml or inline XML
 * with single-quoted attributes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Renlerio.NetSuite.Core.Config;
using Renlerio.NetSuite.Core.Entities;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigEntity_ReadsLineOptionsBomAndNestedLines()
        {
            var entity = new ConfigEntity(Samples.ConfigXml);

            var line = entity[1];

            Assert.Equal(new[] { 1 }, entity.LineItemIds);
            Assert.Equal((1, "BIKE", 3, "BIKES"), (line.ConfigLineNo, line.ModelId, line.SeriesIdentifier.PublishSetId, line.SeriesIdentifier.SeriesId));
            var options = line.LineOptions.ToList();
            Assert.Equal(new[] { "BIKE-ASM", "HELMET-M" }, options.Select(o => o.UsedOptionId));
            Assert.Equal(new[] { "Configured bike", "Helmet" }, options.Select(o => o.UsedOptionDesc));
            Assert.Equal(new[] { 950m, 40m }, options.Select(o => o.UsedUnitPrice));
            Assert.Equal(2m, options[1].Quantity);
            // The helmet option has no assembly, so only the first option leads into the bill of
            // materials.
            Assert.Null(options[1].Assembly);
            var bike = options[0].Assembly;
            Assert.Equal(("R1", "BIKE-ASM", 1m, "Bike route"), (bike.Rid, bike.AssemblyId, bike.Quantity, bike["ERP_RoutingName"]));
            var wheel = bike.SubAssemblies.Single();
            // The sub-assembly is expected to carry its series as the raw text "3:BIKES" and no
            // rid, and the materials below it report the same series.
            Assert.Equal(("WHEEL-ASM", 2m, "3:BIKES", (string)null), (wheel.AssemblyId, wheel.Quantity, wheel.SeriesId, wheel.Rid));
            Assert.Equal(new[] { "SPOKE:32:3:BIKES" }, wheel.Materials.Select(m => $"{m.MaterialId}:{m.Quantity}:{m.SeriesId}"));
            Assert.Equal(new[] { "FRAME" }, bike.Materials.Select(m => m.MaterialId));
            Assert.Equal(new[] { "Weld", "Paint" }, bike.Operations.Select(o => o.OperationName));
            Assert.Equal("10", bike.Operations[0]["ERP_SetupTime"]);
            var nested = line.NestedConfigLines.Single();
            Assert.Equal(("001", "001.002", "BELL"), (line.NestedLineNumber, nested.NestedLineNumber, nested.LineOptions.Single().UsedOptionId));
        }

        [Fact]
        public void ConfigEntity_ReadsNumbersWithAPointUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a parse that followed the current
            // culture would not read "9.95" as 9.95. The test expects every number written with a
            // point to come through exactly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var line = new ConfigEntity(@"<c><lineitem id='1' seriesid='3:BIKES'><category usage='L'>
                    <option id='A' rid='X' CRM_Price='9.95'><quantity>1.5</quantity><unitprice>2.25</unitprice></option></category>
                    <bom><assembly rid='X' id='A' qty='0.5'><material id='M' qty='0.25'/><operation id='O' qty='1.5' ERP_SetupTime='0.5' ERP_RunRate='1.5'/></assembly></bom>
                    </lineitem></c>")[1];

                var option = line.LineOptions.Single();
                var operation = option.Assembly.Operations.Single();
                // The step is built from the operation alone, and its ERP_SetupTime and
                // ERP_RunRate attributes are expected to come back as the doubles 0.5 and 1.5.
                var step = new RoutingStepInfo(operation, null, 1, line.SeriesIdentifier);
                Assert.Equal((1.5m, 2.25m, 9.95m, 0.5m, 0.25m, 1.5m), (option.Quantity, option.UnitPrice, option.UsedUnitPrice, option.Assembly.Quantity, option.Assembly.Materials.Single().Quantity, operation.Quantity));
                Assert.Equal((0.5, 1.5), (step.SetupTime, step.RunRate));
            }
            finally
            {
                // Restoring the saved culture keeps the German setting from leaking into other
                // tests that run on this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConfigLine_DropsABomWithAnErroredAssembly()
        {
            // Sub-assembly B carries an error attribute. That is expected to drop the whole bom:
            // BomXml becomes null and option A gets no assembly, even though its rid X matches.
            var line = new ConfigEntity(@"<c><lineitem id='4' seriesid='1:S'><category usage='L'><option id='A' rid='X'/></category>
                <bom><assembly rid='X' id='A'><assembly id='B' error='No price'/></assembly></bom></lineitem></c>")[4];

            Assert.Null(line.BomXml);
            Assert.Null(line.LineOptions.Single().Assembly);
        }

        [Fact]
        public void ConfigXmlUtility_ReadsIdsCountsAndSeriesOfTopLevelLines()
        {
            const string xml = "<c><lineitem id='3' seriesid='7:CHAIRS'><childconfigs><lineitem id='9'/></childconfigs></lineitem><lineitem id='5'/></c>";

            Assert.Equal(new[] { 3, 5 }, ConfigXmlUtility.GetConfigXmlLineItemIds(xml));
            Assert.Equal(2, ConfigXmlUtility.GetLineItemCount(xml));
            // Null XML is expected to give an empty id list and a count of zero, not an exception.
            Assert.Empty(ConfigXmlUtility.GetConfigXmlLineItemIds(null));
            Assert.Equal(0, ConfigXmlUtility.GetLineItemCount((string)null));
            var seriesId = ConfigXmlUtility.GetCfgLineSeriesId(xml);
            Assert.Equal((7, "CHAIRS"), (seriesId.PublishSetId, seriesId.SeriesId));
        }

        [Theory]
        [InlineData("<lineitem id='1'/>", false)]
        [InlineData("<lineitem id='1' seriesid=' '/>", false)]
        [InlineData("<lineitem id='1' seriesid='CHAIRS'/>", true)]
        public void ConfigXmlUtility_GetCfgLineSeriesId_RejectsAMissingOrBadSeries(string xml, bool wrapsParseError)
        {
            // A missing or blank seriesid fails without an inner FormatException, while text with
            // no publish-set part ("CHAIRS") wraps one. In every case the message quotes the
            // offending lineitem XML.
            var error = Assert.Throws<ArgumentException>(() => ConfigXmlUtility.GetCfgLineSeriesId(xml));

            Assert.StartsWith("Failed to extract SeriesID from configuration line XML:", error.Message);
            Assert.Contains("<lineitem", error.Message);
            Assert.Equal(wrapsParseError, error.InnerException is FormatException);
        }
    }
}
