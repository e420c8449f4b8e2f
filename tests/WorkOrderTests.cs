/*
 * These tests drive a work-order pipeline through a Scenario fixture and then read the saved
 * records back through the fixture's client to check them. The pipeline starts from a
 * configuration whose sales lines and nested work-order infos are matched to stored sales-order
 * lines. ItemCache.VerifyItemsExist then finds or creates the items, the worker's
 * VerifyDefaultAssembly rewrites assembly members, and CreateWorkOrders saves linked work orders
 * and routes. The tests always call VerifyItemsExist before VerifyDefaultAssembly.
 * NetSuiteSettings, ItemCache.Items and HttpContext.Current are static, so each test sets the
 * switches it depends on itself.
 */
using System;
using System.IO;
using System.Linq;
using Renlerio.Common.Utility;
using System.Web;
using System.Web.SessionState;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.MPC.Common.Integration.NetSuite.Configuration;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class WorkOrderTests : TestBase
    {
        [Fact]
        public void NSConfiguration_BuildsSalesLinesAndWorkOrdersMatchedToTheStampedLines()
        {
            var scenario = new Scenario();

            var configuration = scenario.Configuration;

            var salesLines = configuration.SalesLineInfos;
            var storedLines = Scenario.Lines(scenario.Client.Load(scenario.SalesOrderRef));
            Assert.Equal(new[] { "BIKE-ASM", "HELMET-M", "BELL" }, salesLines.Select(s => s.UsedItemId));
            // Expected nested numbers: the first two lines are both "001", and the third,
            // "001.002", extends the "001" prefix.
            Assert.Equal(new[] { "001", "001", "001.002" }, salesLines.Select(s => s.NestedLineNo));
            Assert.Equal(950m, salesLines[0].Price);
            // Each sales line info must hold the stored sales-order line with the same "line"
            // value, in the same order as the stored lines.
            Assert.Equal(storedLines.Select(l => l.GetLong("line")), salesLines.Select(s => s.ExistingLine.NsObjectValue.GetLong("line")));
            var bike = configuration.WorkOrderInfos.Single();
            // Assert.Same checks that the first sales line refers to the very same work-order info
            // object as the configuration's list.
            Assert.Same(bike, salesLines[0].WorkOrderInfo);
            Assert.Equal(("R1", "Bike", "Bike route"), (bike.Rid, bike.Description, bike.RouteName));
            Assert.Equal(scenario.SalesOrderRef.InternalId, bike.ParentRecordRef.InternalId);
            // The bike's parent line number is the first stored sales-order line's "line" value,
            // not its index in the list.
            Assert.Equal(storedLines[0].GetLong("line"), bike.ParentLineNum);
            Assert.Equal(new[] { "WHEEL-ASM", "FRAME" }, bike.Components.Select(c => c.UsedItemId));
            // ToArray gives Assert.Equal two enum sequences to compare element by element.
            Assert.Equal(new[] { NsRecordType.assemblyItem, NsRecordType.inventoryItem }, bike.Components.Select(c => c.ProductType).ToArray());
            Assert.Equal(new[] { "Weld", "Paint" }, bike.RoutingSteps.Select(s => s.RoutingStep.NsObjectValue.GetString("operationName")));
            // Operation sequences follow the routing steps' order, starting at 1 with Weld.
            Assert.Equal(new[] { 1, 2 }, bike.RoutingSteps.Select(s => s.OperationSequence));
            var wheel = bike.Components[0].WorkOrderInfo;
            // Component work-order infos point back to their parent, so wheel is one level below
            // bike.
            Assert.Same(bike, wheel.ParentWorkOrderInfo);
            // The wheel work order carries quantity 2, the same quantity the wheel member gets in
            // the bike assembly.
            Assert.Equal(2d, wheel.WorkOrder.GetDouble("quantity"));
            Assert.Equal(new[] { "SPOKE" }, wheel.Components.Select(c => c.UsedItemId));
            Assert.Equal(5d, wheel.RoutingSteps.Single().RoutingStep.NsObjectValue.GetDouble("setupTime"));
        }

        [Fact]
        public void VerifyItemsExist_FindsCachedAndExistingItemsAndCreatesTheMissingOnes()
        {
            var scenario = new Scenario();
            var helmetId = scenario.SaveItem("HELMET-M", NsRecordType.inventoryItem);
            // A mapping row in dbo.OptionMrpId stores BELL as "recordType|internalId". The test
            // then expects that value in the cache, and no item record saved for BELL.
            Db.Exec("INSERT INTO dbo.OptionMrpId VALUES ('BELL', 'inventoryItem|999')");

            // A null session is passed here; the concurrent test passes a real request session
            // instead.
            ItemCache.VerifyItemsExist(scenario.Client, scenario.Configuration, null, scenario.Worker);

            var bikeAssembly = scenario.Item("BIKE-ASM");
            Assert.Equal(NsRecordType.assemblyItem, bikeAssembly.RecordRef.RecordType);
            Assert.Equal("Bike", bikeAssembly.GetString("description"));
            // The newly created assembly's first member is expected to reference the REQ-ITEM item
            // rather than a configured component.
            var placeholder = bikeAssembly.GetNsObject("memberList").GetNsObject("itemMember")[0].NsObjectValue;
            Assert.Equal(scenario.Item("REQ-ITEM").RecordRef.InternalId, placeholder.GetNsRecordRef("item").InternalId);
            Assert.Equal(NsRecordType.assemblyItem, scenario.Item("WHEEL-ASM").RecordRef.RecordType);
            Assert.Equal("Spoke", scenario.Item("SPOKE").GetString("salesDescription"));
            Assert.Equal(NsRecordType.inventoryItem, scenario.Item("FRAME").RecordRef.RecordType);
            // Cache values join the record type and internal id with "|", for example
            // "inventoryItem|" plus the saved helmet id.
            Assert.Equal("inventoryItem|" + helmetId, ItemCache.Items["HELMET-M"]);
            Assert.Equal("inventoryItem|999", ItemCache.Items["BELL"]);
            Assert.Null(scenario.Item("BELL"));
        }

        [Fact]
        public void VerifyItemsExist_WithCreationOff_FailsOnTheFirstMissingProduct()
        {
            var scenario = new Scenario();
            // Creation is switched off after the scenario is built. BIKE-ASM, the first configured
            // item, must then raise the error, and nothing may be saved for it.
            NetSuiteSettings.CreateMissingProductsEnabled = false;

            var error = Assert.Throws<ApplicationException>(() => ItemCache.VerifyItemsExist(scenario.Client, scenario.Configuration, null, scenario.Worker));

            Assert.Equal("Product 'BIKE-ASM' does not exist, NetSuite internal id could not be identified.", error.Message);
            Assert.Null(scenario.Item("BIKE-ASM"));
        }

        [Fact]
        public void VerifyDefaultAssembly_ReplacesThePlaceholderMembersWithTheConfiguredComponents()
        {
            var scenario = new Scenario();
            ItemCache.VerifyItemsExist(scenario.Client, scenario.Configuration, null, scenario.Worker);

            // VerifyDefaultAssembly runs on items that VerifyItemsExist has just created, so the
            // call order above is needed.
            scenario.Worker.VerifyDefaultAssembly();

            // Each entry reads item:quantity:description, built by the members helper. Bike gets 2
            // wheels and 1 frame, and the wheel gets 32 spokes.
            Assert.Equal(new[] { "WHEEL-ASM:2:Wheel", "FRAME:1:Frame" }, members(scenario, "BIKE-ASM"));
            Assert.Equal(new[] { "SPOKE:32:Spoke" }, members(scenario, "WHEEL-ASM"));
        }

        [Fact]
        public void ConcurrentPaths_RunThroughTheSessionOfTheRequest()
        {
            // Concurrency is capped at 2 connections per session before the scenario is built.
            NetSuiteSettings.MaxConcurrentConnectionsPerSession = 2;
            var scenario = new Scenario();
            // The fake request gets an in-process session with id "session-1", a timeout of 20 and
            // cookie mode.
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("session-1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // HttpContext.Current is set so that code reading the ambient context finds the same
            // session that is passed explicitly below.
            HttpContext.Current = context;
            try
            {
                ItemCache.VerifyItemsExist(scenario.Client, scenario.Configuration, HttpContext.Current.Session, scenario.Worker);
                scenario.Worker.VerifyDefaultAssembly();
            }
            finally
            {
                // Resetting it in finally keeps later tests from inheriting this request context,
                // even when a call above throws.
                HttpContext.Current = null;
            }

            // Every missing item must still be created when the work is split over concurrent
            // paths.
            Assert.All(new[] { "HELMET-M", "BELL", "SPOKE", "FRAME" }, id => Assert.NotNull(scenario.Item(id)));
            Assert.Equal(new[] { "WHEEL-ASM:2:Wheel", "FRAME:1:Frame" }, members(scenario, "BIKE-ASM"));
            Assert.Equal(new[] { "SPOKE:32:Spoke" }, members(scenario, "WHEEL-ASM"));
        }

        [Theory]
        [InlineData(WorkorderBehavior.Append)]
        [InlineData(WorkorderBehavior.ClearAll)]
        public void CreateWorkOrders_SavesLinkedWorkOrdersWithComponentsAndRoutes(WorkorderBehavior behavior)
        {
            // The theory runs under both work-order behaviors and expects the same linked
            // structure from a fresh scenario.
            NetSuiteSettings.WorkorderBehavior = behavior;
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
            Assert.Equal(scenario.Item("WHEEL-ASM").RecordRef.InternalId, wheelOrder.GetNsRecordRef("assemblyItem").InternalId);
            Assert.Equal(new[] { "SPOKE" }, Scenario.Lines(wheelOrder).Select(l => itemId(scenario, l)));
            var route = scenario.Client.Load(bikeOrder.GetNsRecordRef("manufacturingRouting"));
            Assert.Equal("Bike route", route.GetString("name"));
            // The location entry is read by reflection through its InternalId property.
            Assert.Equal("L5", route.GetNsObject("locationList")[0].Value.GetPropertyValue<string>("InternalId"));
            Assert.Equal(new[] { "Weld", "Paint" }, Scenario.Lines(route, "routingStepList", "manufacturingRoutingRoutingStep").Select(s => s.GetString("operationName")));
            var lace = Scenario.Lines(scenario.Client.Load(wheelOrder.GetNsRecordRef("manufacturingRouting")), "routingStepList", "manufacturingRoutingRoutingStep").Single();
            Assert.Equal("Lace", lace.GetString("operationName"));
            // The lace step's work center is expected as an entityGroup reference with internal id
            // 7.
            Assert.Equal((NsRecordType.entityGroup, "7"), (lace.GetNsRecordRef("manufacturingWorkCenter").RecordType, lace.GetNsRecordRef("manufacturingWorkCenter").InternalId));
        }

        [Fact]
        public void CreateWorkOrders_WithACacheEmptiedSinceTheConfigurationWasBuilt_TakesComponentItemsFromTheItemCache()
        {
            var scenario = new Scenario();
            scenario.CreateWorkOrders();
            // Expiring the cache and rebuilding the configuration means the second run must look
            // component items up in the cache again instead of relying on references held by the
            // earlier configuration.
            ItemCache.ExpireItems();
            scenario.Configure();

            scenario.CreateWorkOrders();

            var bikeOrder = scenario.Load(scenario.Configuration.WorkOrderInfos.Single().WorkOrderId);
            Assert.Equal(new[] { "WHEEL-ASM", "FRAME" }, Scenario.Lines(bikeOrder).Select(l => itemId(scenario, l)));
        }

        [Fact]
        public void CreateWorkOrders_Legacy_LinksParentsAndChildrenThroughCustomFieldsWithoutRoutes()
        {
            // With v2016_2, links go through the custom fields custbodyexp_createdfrom and
            // custcolexp_workorder, and no manufacturing route is set.
            var scenario = new Scenario(NsVersion.v2016_2);

            scenario.CreateWorkOrders();

            var bike = scenario.Configuration.WorkOrderInfos.Single();
            var wheel = bike.Components[0].WorkOrderInfo;
            var bikeOrder = scenario.Load(bike.WorkOrderId);
            // The custom field value is cast to NsFieldListRef so its single list entry can be
            // read.
            var createdFrom = (NsFieldListRef)bikeOrder.GetNsObject("customFieldList").Properties["custbodyexp_createdfrom"].Value;
            Assert.Equal("custbodyexp_createdfrom", createdFrom.InternalId);
            Assert.Equal(scenario.SalesOrderRef.InternalId, createdFrom.List.Single().ValueId);
            var wheelCreatedFrom = (NsFieldListRef)scenario.Load(wheel.WorkOrderId).GetNsObject("customFieldList").Properties["custbodyexp_createdfrom"].Value;
            Assert.Equal(bike.WorkOrderId, wheelCreatedFrom.List.Single().ValueId);
            var wheelLink = Scenario.Lines(bikeOrder)[0].GetNsObject("customFieldList").GetNsFieldListRef("custcolexp_workorder");
            Assert.Equal(wheel.WorkOrderId, wheelLink.List.Single().ValueId);
            Assert.Equal(new[] { "WHEEL-ASM", "FRAME" }, Scenario.Lines(bikeOrder).Select(l => itemId(scenario, l)));
            Assert.Null(bikeOrder.GetNsRecordRef("manufacturingRouting"));
        }

        /// <summary>
        /// Each row gives behavior, whether BIKE-ASM is new, and whether a route is expected. For
        /// example, in the row (Independently, false, false) BIKE-ASM is saved first, so RouteId
        /// stays null. In (Singly, false, true) the existing assembly still gets a route.
        /// </summary>
        [Theory]
        [InlineData(RouteCreateBehavior.UseBillOfMaterialList, false, false)]
        [InlineData(RouteCreateBehavior.Independently, false, false)]
        [InlineData(RouteCreateBehavior.Independently, true, true)]
        [InlineData(RouteCreateBehavior.Singly, false, true)]
        public void VerifyItemsExist_CreatesRoutesPerRouteBehavior(RouteCreateBehavior behavior, bool assemblyIsNew, bool routed)
        {
            NetSuiteSettings.RouteCreateBehavior = behavior;
            var scenario = new Scenario();
            // An assembly counts as existing only when it is saved before VerifyItemsExist runs.
            if (!assemblyIsNew)
            {
                scenario.SaveItem("BIKE-ASM", NsRecordType.assemblyItem);
            }

            ItemCache.VerifyItemsExist(scenario.Client, scenario.Configuration, null, scenario.Worker);

            Assert.Equal(routed, scenario.Configuration.WorkOrderInfos.Single().RouteId != null);
        }

        [Fact]
        public void CreateWorkOrders_ReusesTheRouteOfTheSameItemAndName()
        {
            NetSuiteSettings.RouteCreateBehavior = RouteCreateBehavior.Singly;
            var scenario = new Scenario();
            var bikeAssemblyId = scenario.SaveItem("BIKE-ASM", NsRecordType.assemblyItem);
            // A route named "Bike route" already exists for BIKE-ASM, so CreateWorkOrders is
            // expected to reuse its id rather than save another.
            var route = scenario.Client.CreateRecord(NsRecordType.manufacturingRouting);
            route.SetString("name", "Bike route");
            route.SetNsRecordRef("item", new NsRecordRef(NsRecordType.assemblyItem, bikeAssemblyId));
            var routeId = scenario.Client.Save(route).InternalId;

            scenario.CreateWorkOrders();

            var bikeOrder = scenario.Load(scenario.Configuration.WorkOrderInfos.Single().WorkOrderId);
            Assert.Equal(routeId, bikeOrder.GetNsRecordRef("manufacturingRouting").InternalId);
        }

        [Fact]
        public void CreateWorkOrders_WithoutAParentSourceLine_Throws()
        {
            // Without a stamped configured line, the parent source line index is 0, and
            // CreateWorkOrders must reject that with an ArgumentException.
            var scenario = new Scenario(stampConfiguredLine: false);

            var error = Assert.Throws<ArgumentException>(() => scenario.CreateWorkOrders());

            Assert.StartsWith("Cannot create workorders for a source line index of 0", error.Message);
        }

        [Theory]
        [InlineData(NsVersion.Ns2013_1)]
        [InlineData(NsVersion.v2016_2)]
        public void CleanupExistingAndChildren_DeletesTheLinkedWorkOrderAndItsChildren(NsVersion version)
        {
            var scenario = new Scenario(version);
            scenario.CreateWorkOrders();
            var bike = scenario.Configuration.WorkOrderInfos.Single();
            var wheelId = bike.Components[0].WorkOrderInfo.WorkOrderId;
            var salesOrder = scenario.Client.Load(scenario.SalesOrderRef);
            // The sales line's custcolexp_workorder field is pointed at the bike work order and
            // saved. Deletion is enabled, and the configuration is rebuilt so that it sees this
            // link.
            Scenario.Lines(salesOrder)[0].GetNsObject("customFieldList").Properties["custcolexp_workorder"].Value =
                new NsFieldListRef(null, "custcolexp_workorder", new[] { new NsListOrRecordRef(bike.WorkOrderId, null, "", "", "", "") });
            scenario.Client.Save(salesOrder);
            NetSuiteSettings.DeleteExistingWorkorders = true;
            scenario.Configure();

            // "R1" is the bike's Rid, which the first test expects.
            scenario.Worker.CleanupExistingAndChildren("R1");

            Assert.Null(scenario.Load(bike.WorkOrderId));
            Assert.Null(scenario.Load(wheelId));
            // Cleanup removes work orders only; the assembly item stays.
            Assert.NotNull(scenario.Item("BIKE-ASM"));
        }

        [Fact]
        public void RemoveWorkOrderAndChildren_LeavesTheWorkOrderUncreated()
        {
            var scenario = new Scenario();

            // Removing R1 before creation leaves the worker with no work-order infos, and the
            // configuration's info keeps a null WorkOrderId.
            scenario.Worker.RemoveWorkOrderAndChildren("R1");
            scenario.CreateWorkOrders();

            Assert.Empty(scenario.Worker.WorkOrderInfos);
            Assert.Null(scenario.Configuration.WorkOrderInfos.Single().WorkOrderId);
        }

        /// <summary>
        /// Resolves a line's item reference to the item's itemId by loading the item record.
        /// </summary>
        private static string itemId(Scenario scenario, NsObject line)
        {
            return scenario.Client.Load(line.GetNsRecordRef("item")).GetString("itemId");
        }

        /// <summary>
        /// Formats each member of an assembly's memberList.itemMember, in stored order, for
        /// sequence comparison.
        /// </summary>
        private static string[] members(Scenario scenario, string assemblyId)
        {
            var members = scenario.Item(assemblyId).GetNsObject("memberList").GetNsObject("itemMember").Properties.Values;
            return members.Select(m => $"{itemId(scenario, m.NsObjectValue)}:{m.NsObjectValue.GetDouble("quantity")}:{m.NsObjectValue.GetString("memberDescr")}").ToArray();
        }
    }
}
