using System;
using System.Linq;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.MPC.Common.Integration.NetSuite.Configuration;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class WorkOrderTests : TestBase
    {
        [Fact]
        public void CreateWorkOrders_Append_SavesLinkedWorkOrdersWithComponentsAndRoutes()
        {
            NetSuiteSettings.RouteCreateBehavior = RouteCreateBehavior.Singly;
            var scenario = new Scenario();

            scenario.CreateWorkOrders();

            var bike = scenario.Configuration.WorkOrderInfos.Single();
            var wheel = bike.Components[0].WorkOrderInfo;
            var bikeOrder = scenario.Load(bike.WorkOrderId);
            var wheelOrder = scenario.Load(wheel.WorkOrderId);
            var salesLine = Scenario.Lines(scenario.Client.Load(scenario.SalesOrderRef))[0];
            Assert.Equal(scenario.Item("BIKE-ASM").RecordRef.InternalId, bikeOrder.GetNsRecordRef("assemblyItem").InternalId);
            Assert.Equal(scenario.SalesOrderRef.InternalId, bikeOrder.GetString("sourceTransactionId"));
            Assert.Equal(salesLine.GetLong("line"), bikeOrder.GetLong("sourceTransactionLine"));
            Assert.Equal(new[] { "WHEEL-ASM", "FRAME" }, Scenario.Lines(bikeOrder).Select(l => itemId(scenario, l)));
            Assert.Equal(bike.WorkOrderId, wheelOrder.GetString("sourceTransactionId"));
            Assert.Equal(Scenario.Lines(bikeOrder)[0].GetLong("line"), wheelOrder.GetLong("sourceTransactionLine"));
            Assert.Equal(new[] { "SPOKE" }, Scenario.Lines(wheelOrder).Select(l => itemId(scenario, l)));
            var route = scenario.Client.Load(bikeOrder.GetNsRecordRef("manufacturingRouting"));
            Assert.Equal("Bike route", route.GetString("name"));
            Assert.Equal(new[] { "Weld", "Paint" }, Scenario.Lines(route, "routingStepList", "manufacturingRoutingRoutingStep").Select(s => s.GetString("operationName")));
        }

        private static string itemId(Scenario scenario, NsObject line)
        {
            return scenario.Client.Load(line.GetNsRecordRef("item")).GetString("itemId");
        }
    }
}
