/*
 * Runs one configured sales order line through to printed work orders against a NetSuite service
 * proxy. Main sets the shared NetSuiteSettings and saves the two required items first. It then
 * builds a sales order whose lines stampLines derives from the configuration's first line item and
 * its nested lines. The saved order is loaded back into an NSConfiguration, and BomRouteWorker
 * uses it to check items, then the default assembly, then to create the work orders. print then
 * loads each resulting work order, its component items and any routing, and writes them to the
 * console.
 */
namespace Renlerio.NetSuite.Example
{
    using System;
    using System.IO;
    using System.Linq;
    using Renlerio.MPC.Common.Integration;
    using Renlerio.MPC.Common.Integration.NetSuite;
    using Renlerio.MPC.Common.Integration.NetSuite.Configuration;
    using Renlerio.NetSuite.Core;
    using Renlerio.NetSuite.Core.Config;
    using Renlerio.NetSuite.Core.Entities;

    /// <summary>
    /// Does the hosting integrator's part: creates the work orders of a configured sales order line
    /// from the configuration XML named on the command line, and prints them as NetSuite (here the
    /// stand-in) stores them.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the path of the configuration XML, is accepted; anything else
            // prints the usage and exits with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Renlerio.NetSuite.Example.exe <configuration.xml>");
                return 2;
            }

            var identifier = new NetSuiteIdentifier { Account = "TSTDRV1", RoleId = "3", Version = NsVersion.Ns2013_1 };
            var client = NsServiceFactory.CreateServiceProxy(new NsServiceCredential(identifier, "admin@example.com", "secret", "3"));
            // These settings are static and shared by every later call, so they are set before any
            // configuration or worker is built; Version is copied from the identifier so both
            // agree.
            NetSuiteSettings.Version = identifier.Version;
            NetSuiteSettings.RequiredItem = "REQ-ITEM";
            NetSuiteSettings.WorkorderRequiredItem = "WO-REQ-ITEM";
            NetSuiteSettings.CreateMissingProductsEnabled = true;
            NetSuiteSettings.RouteCreateBehavior = RouteCreateBehavior.Singly;
            NetSuiteSettings.WorkorderBehavior = WorkorderBehavior.Append;

            // Each of the two required item ids gets a saved non-inventory sale item, so the items
            // named for new assemblies and for dropped work order lines exist in the account.
            foreach (var itemId in new[] { NetSuiteSettings.RequiredItem, NetSuiteSettings.WorkorderRequiredItem })
            {
                var item = client.CreateRecord(NsRecordType.nonInventorySaleItem);
                item.SetString("itemId", itemId);
                client.Save(item);
            }

            var configEntity = new ConfigEntity(File.ReadAllText(args[0]));
            // Only the first line item id is used; First throws InvalidOperationException when the
            // configuration has none.
            var configLine = configEntity[configEntity.LineItemIds.First()];
            var salesOrder = client.CreateRecord(NsRecordType.salesOrder);
            salesOrder.SetNsRecordRef(Globals.EntityProperty, new NsRecordRef(NsRecordType.customer, "C100"));
            salesOrder.SetNsRecordRef(Globals.LocationProperty, new NsRecordRef(NsRecordType.location, "L5"));
            // Every option of the line and of its nested lines goes into the order's single item
            // list.
            stampLines(client, salesOrder.GetNsObject(Globals.ItemListProperty).GetNsObject(Globals.ItemProperty), configLine);
            var salesOrderRef = client.Save(salesOrder);

            var saveContext = new SaveContext { LineItemId = configLine.ConfigLineNo, SeriesId = configLine.SeriesId };
            // The configuration reads the sales order as loaded back from the service after the
            // save, not the unsaved record built above.
            var configuration = new NSConfiguration(client.Load(salesOrderRef), configEntity, saveContext, client);
            var worker = new BomRouteWorker(client, configuration);
            ItemCache.VerifyItemsExist(client, configuration, null, worker);
            worker.VerifyDefaultAssembly();
            worker.CreateWorkOrders();

            Console.WriteLine($"Sales order {salesOrderRef.ExternalId} (internal id {salesOrderRef.InternalId})");
            foreach (var workOrderInfo in ItemCache.getFlattenedWorkOrders(configuration.WorkOrderInfos))
            {
                print(client, client.Load(new NsRecordRef(NsRecordType.workOrder, workOrderInfo.WorkOrderId)));
            }

            return 0;
        }

        /// <summary>
        /// Adds a sales line per configured option, stamped with its line, nested line and record id.
        /// </summary>
        private static void stampLines(INsServiceProxy client, NsObject lines, ConfigLine configLine)
        {
            // Each key is the list's count before the add, so keys count up across recursive
            // calls: a line with options A and B and one nested line with option C gives keys [0],
            // [1] and [2].
            foreach (var option in configLine.LineOptions)
            {
                lines.Add(client.CreateLineItem(NsRecordType.salesOrder, new NsRecordRef(NsRecordType.inventoryItem), configLine.ConfigLineNo,
                    configLine.NestedLineNumber, option.Rid, $"[{lines.Properties.Count}]"));
            }

            foreach (var nestedLine in configLine.NestedConfigLines)
            {
                // Nested lines are appended depth first, after the parent's own options, into the
                // same list.
                stampLines(client, lines, nestedLine);
            }
        }

        private static void print(INsServiceProxy client, NsRecord workOrder)
        {
            Console.WriteLine();
            Console.WriteLine($"Work order {workOrder.RecordRef.ExternalId} (internal id {workOrder.RecordRef.InternalId})");
            Console.WriteLine($"  assembly item: {itemId(client, workOrder.GetNsRecordRef("assemblyItem"))} x {workOrder.GetDouble("quantity")}");
            Console.WriteLine($"  source: transaction {workOrder.GetString(Globals.SourceTransactionIdProperty)}, line {workOrder.GetLong(Globals.SourceTransactionLineProperty)}");
            foreach (var line in workOrder.GetNsObject(Globals.ItemListProperty).GetNsObject(Globals.ItemProperty).Properties.Values.Select(p => p.NsObjectValue))
            {
                Console.WriteLine($"  line {line.GetLong(Globals.LineProperty)}: {itemId(client, line.GetNsRecordRef(Globals.ItemProperty))} x {line.GetDouble("quantity")} ({line.GetString("description")})");
            }

            var routeRef = workOrder.GetNsRecordRef("manufacturingRouting");
            // A work order with no routing prints no routing section.
            if (routeRef != null)
            {
                var route = client.Load(routeRef);
                Console.WriteLine($"  routing {route.GetString(Globals.NameProperty)} (internal id {routeRef.InternalId}):");
                foreach (var step in route.GetNsObject(Globals.RouteStepListProperty).GetNsObject(Globals.RouteStepProperty).Properties.Values.Select(p => p.NsObjectValue))
                {
                    Console.WriteLine($"    step {step.GetLong("operationSequence")}: {step.GetString("operationName")}, setup {step.GetDouble("setupTime")}, run rate {step.GetDouble("runRate")}");
                }
            }
        }

        private static string itemId(INsServiceProxy client, NsRecordRef itemRef)
        {
            // A null reference prints (none); an item that loads as null gives null, which
            // interpolation writes as empty text.
            return itemRef != null ? client.Load(itemRef)?.GetString("itemId") : "(none)";
        }
    }
}
