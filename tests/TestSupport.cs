/*
 * Shared fixtures for the test project. TestBase resets NetSuiteSettings, expires the item and
 * integrator caches and truncates the integrator tables before each test, and Db runs SQL through
 * the library's own connection string. Samples holds a configuration document and a credential
 * factory. Scenario builds a proxy, the required items and a sales order, then an NSConfiguration
 * and a BomRouteWorker on that order. All of this is process-wide state or one shared database, so
 * parallel test runs are turned off.
 */
using System.Linq;
using Npgsql;
using Renlerio.Common.DataAccess;
using Renlerio.MPC.Common.Integration;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.MPC.Common.Integration.NetSuite.Configuration;
using Renlerio.NetSuite.Core.Config;
using Renlerio.NetSuite.Core.Entities;
using Xunit;

// The library keeps settings and caches in statics, and the tests share one database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renlerio.NetSuite.Core.Tests
{
    /// <summary>
    /// Puts the library's settings and caches back to their start and empties the integrator
    /// database before each test.
    /// </summary>
    public abstract class TestBase
    {
        /// <summary>
        /// xUnit builds a new test class instance for every test, so this runs before each test in
        /// a derived class. Scenario overrides RequiredItem, WorkorderRequiredItem and
        /// CreateMissingProductsEnabled afterwards, so tests without a Scenario keep these values.
        /// </summary>
        protected TestBase()
        {
            NetSuiteSettings.RouteCreateBehavior = RouteCreateBehavior.UseBillOfMaterialList;
            NetSuiteSettings.WorkorderBehavior = WorkorderBehavior.Append;
            NetSuiteSettings.CreateDefaultAssembliesBehavior = CreateDefaultAssembliesBehavior.Singly;
            NetSuiteSettings.MaxConcurrentConnectionsPerSession = 1;
            NetSuiteSettings.RequiredItem = null;
            NetSuiteSettings.WorkorderRequiredItem = null;
            NetSuiteSettings.CreateMissingProductsEnabled = false;
            NetSuiteSettings.RetrieveProductIdsEnabled = true;
            NetSuiteSettings.UseItemCacheEnabled = true;
            NetSuiteSettings.DeleteExistingWorkorders = false;
            NetSuiteSettings.Version = NsVersion.Ns2013_1;
            // Expiring the caches matters as much as truncating the tables, since a cache filled
            // by an earlier test would otherwise still answer with old rows.
            ItemCache.ExpireItems();
            IntegratorCache.ExpireMappedProperties();
            IntegratorCache.ExpireContextProperties();
            // One TRUNCATE clears every table the tests seed, including EntityMapping written by
            // AddMapping.
            Db.Exec("TRUNCATE dbo.CT_HeaderProp, dbo.CT_SeriesHeaderProp, dbo.CT_CRMProp, dbo.CT_CatProp, dbo.OptionMrpId, dbo.ContextPropField, dbo.EntityMapping");
        }
    }

    public static class Db
    {
        /// <summary>
        /// Runs the SQL on the library's integrator database, with the arguments as @p0, @p1, ...
        /// </summary>
        public static void Exec(string sql, params object[] args)
        {
            // A new connection per call; the using blocks dispose the command and connection even
            // when the SQL fails.
            using (var connection = new NpgsqlConnection(Data.ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (var i = 0; i < args.Length; i++)
                {
                    // The parameter names carry no @ and match the @p0, @p1 placeholders by
                    // position in args.
                    command.Parameters.AddWithValue("p" + i, args[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        public static void AddMapping(string entityType, string mappingXml, string seriesId = "BIKES")
        {
            // The VALUES list names no columns, so it depends on the column order of
            // dbo.EntityMapping. Only seriesId, entityType and the XML are passed as parameters.
            Exec("INSERT INTO dbo.EntityMapping VALUES ('Outbound', 'NS', @p0, @p1, @p2)", seriesId, entityType, mappingXml);
        }
    }

    public static class Samples
    {
        public const string ConfigXml = @"<configuration>
  <lineitem id='1' modelid='BIKE' seriesid='3:BIKES'>
    <category usage='L'>
      <option id='BIKE-CFG' rid='R1' ERP_ItemNo='BIKE-ASM' CRM_ProductDesc='Configured bike' CRM_Price='950'>
        <description>Bike</description><quantity>1</quantity><unitprice>900</unitprice>
      </option>
      <option id='HELMET' runtimeId='HELMET-M'><description>Helmet</description><quantity>2</quantity><unitprice>40</unitprice></option>
    </category>
    <category usage='X'><option id='IGNORED'/></category>
    <bom>
      <assembly rid='R1' id='BIKE-ASM' name='Bike' qty='1' seriesid='3:BIKES' ERP_RoutingName='Bike route'>
        <assembly id='WHEEL-ASM' name='Wheel' qty='2'>
          <material id='SPOKE' name='Spoke' qty='32'/>
          <operation id='LACE' name='Lace' ERP_SetupTime='5' ERP_RunRate='1.5' ERP_WorkCenter='7'/>
        </assembly>
        <material id='FRAME' name='Frame' qty='1'/>
        <operation id='WELD' name='Weld' ERP_SetupTime='10' ERP_RunRate='2'/>
        <operation id='PAINT' name='Paint'/>
      </assembly>
    </bom>
    <childconfigs>
      <lineitem id='2' seriesid='3:BIKES'>
        <category usage='L'><option id='BELL' rid='R2'><description>Bell</description><quantity>1</quantity></option></category>
      </lineitem>
    </childconfigs>
  </lineitem>
</configuration>";

        /// <summary>
        /// Account, email, password and role are all set, which RecordModelTests shows is what
        /// IsLoginReady needs; the version selects the proxy.
        /// </summary>
        public static NsServiceCredential Credential(NsVersion version)
        {
            var identifier = new NetSuiteIdentifier { Account = "TSTDRV1", RoleId = "3", Version = version };
            return new NsServiceCredential(identifier, "admin@example.com", "secret", "3");
        }
    }

    /// <summary>
    /// The host's part: a stand-in proxy from the factory holding the required items and a sales
    /// order whose lines are stamped for the sample configuration, and the configuration built on
    /// it.
    /// </summary>
    public sealed class Scenario
    {
        /// <summary>
        /// The required items are set and saved before the order is built. Line [0] carries rid R1
        /// and is added only when stampConfiguredLine is true. Line [1] has no rid, and line [2]
        /// under "001.002" carries R2. Configure runs last so it reads the saved order.
        /// </summary>
        public Scenario(NsVersion version = NsVersion.Ns2013_1, bool stampConfiguredLine = true)
        {
            NetSuiteSettings.RequiredItem = "REQ-ITEM";
            NetSuiteSettings.WorkorderRequiredItem = "WO-REQ-ITEM";
            NetSuiteSettings.CreateMissingProductsEnabled = true;
            Client = NsServiceFactory.CreateServiceProxy(Samples.Credential(version));
            SaveItem("REQ-ITEM", NsRecordType.nonInventorySaleItem);
            SaveItem("WO-REQ-ITEM", NsRecordType.nonInventorySaleItem);

            var salesOrder = Client.CreateRecord(NsRecordType.salesOrder);
            salesOrder.SetNsRecordRef("entity", new NsRecordRef(NsRecordType.customer, "C100"));
            salesOrder.SetNsRecordRef("location", new NsRecordRef(NsRecordType.location, "L5"));
            var lines = salesOrder.GetNsObject("itemList").GetNsObject("item");
            if (stampConfiguredLine)
            {
                lines.Add(Client.CreateLineItem(NsRecordType.salesOrder, new NsRecordRef(NsRecordType.assemblyItem), 1, "001", "R1", "[0]"));
            }
            lines.Add(Client.CreateLineItem(NsRecordType.salesOrder, new NsRecordRef(NsRecordType.inventoryItem), 1, "001", null, "[1]"));
            lines.Add(Client.CreateLineItem(NsRecordType.salesOrder, new NsRecordRef(NsRecordType.inventoryItem), 2, "001.002", "R2", "[2]"));
            // The returned ref is kept so that Configure can reload the order from the proxy.
            SalesOrderRef = Client.Save(salesOrder);
            Configure();
        }

        public INsServiceProxy Client { get; }
        public NsRecordRef SalesOrderRef { get; }
        public NSConfiguration Configuration { get; private set; }
        public BomRouteWorker Worker { get; private set; }

        public string SaveItem(string itemId, NsRecordType type)
        {
            var item = Client.CreateRecord(type);
            item.SetString("itemId", itemId);
            return Client.Save(item).InternalId;
        }

        /// <summary>
        /// Builds the configuration and its worker on the sales order as stored now.
        /// </summary>
        public void Configure()
        {
            // The configuration is built on a freshly loaded copy of the order, so a later call
            // picks up changes saved since. Configuration and Worker are replaced together so the
            // worker always uses the current configuration.
            var saveContext = new SaveContext { LineItemId = 1, SeriesId = "3:BIKES" };
            Configuration = new NSConfiguration(Client.Load(SalesOrderRef), new ConfigEntity(Samples.ConfigXml), saveContext, Client);
            Worker = new BomRouteWorker(Client, Configuration);
        }

        /// <summary>
        /// Runs the whole job: items, default assemblies, work orders.
        /// </summary>
        public void CreateWorkOrders()
        {
            ItemCache.VerifyItemsExist(Client, Configuration, null, Worker);
            Worker.VerifyDefaultAssembly();
            Worker.CreateWorkOrders();
        }

        public NsRecord Load(string internalId)
        {
            return Client.Load(new NsRecordRef(NsRecordType.workOrder, internalId));
        }

        public NsRecord Item(string itemId)
        {
            return Client.GetItem(itemId);
        }

        /// <summary>
        /// The defaults read a sales order's item lines. Each line is the NsObject value of a
        /// property under the list's line object, in the order of Properties.Values.
        /// </summary>
        public static NsObject[] Lines(NsRecord record, string list = "itemList", string line = "item")
        {
            return record.GetNsObject(list).GetNsObject(line).Properties.Values.Select(p => p.NsObjectValue).ToArray();
        }
    }
}
