/*
 * Checks IntegratorCache: mapped properties read from the CT_ property tables for a series and
 * record type, and context field names read from ContextPropField, each kept until its Expire
 * method is called. Tests seed rows with Db.Exec after TestBase's truncation, then compare the
 * first read, later reads and reads after expiry. The last test reads both caches while another
 * thread keeps expiring them.
 */
using System.Linq;
using System.Threading;
using Renlerio.Common;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class RegistryTests : TestBase
    {
        private static readonly SeriesIdentifier Bikes = new SeriesIdentifier("3:BIKES");

        [Fact]
        public void GetMappedProperties_ReadsHeaderAndLinePropertiesPerRecordType()
        {
            // Only one row per query should survive. Gone is flagged missing, Other has no series
            // link, META is a meta property, NOCAT has no CT_CatProp row, and publish set 4 does
            // not match series "3:BIKES".
            Db.Exec(@"INSERT INTO dbo.CT_HeaderProp (PublishSetID, FieldName, NsOrderFieldName, IsNsOrderFieldMissing, HostEntityType) VALUES
                (3, 'PONumber', 'otherrefnum', false, 'String'), (3, 'Gone', 'custbody_gone', true, 'String'), (3, 'Other', 'custbody_other', false, 'String');
                INSERT INTO dbo.CT_SeriesHeaderProp VALUES (3, 'BIKES', 'PONumber'), (3, 'BIKES', 'Gone');
                INSERT INTO dbo.CT_CRMProp (PublishSetID, PropID, NsOrderFieldName, NSProdOrderFieldName, HostEntityType, IsMetaProperty) VALUES
                (3, 'ERP_Color', 'custcol_color', 'custbody_wo_color', 'String|77|40', 0), (3, 'META', 'custcol_meta', NULL, 'String', 1),
                (3, 'NOCAT', 'custcol_nocat', NULL, 'String', 0), (4, 'ERP_Color', 'custcol_other', NULL, 'String', 0);
                INSERT INTO dbo.CT_CatProp VALUES (3, 'ERP_Color'), (3, 'META'), (4, 'ERP_Color');");

            var header = IntegratorCache.GetMappedProperties(Bikes, NsRecordType.salesOrder, true).Single();
            var line = IntegratorCache.GetMappedProperties(Bikes, NsRecordType.salesOrder, false).Single();
            var workOrderHeader = IntegratorCache.GetMappedProperties(Bikes, NsRecordType.workOrder, true).Single();

            // For a header property, Id and FieldName both take NsOrderFieldName.
            Assert.Equal(("otherrefnum", "otherrefnum", "String"), (header.Id, header.FieldName, header.HostEntityType));
            Assert.Equal(("ERP_Color", "custcol_color", "String", "77", "40"), (line.Id, line.FieldName, line.HostEntityType, line.InternalId, line.ValueTypeId));
            // A workOrder header is expected to use the CRM property's NSProdOrderFieldName rather
            // than NsOrderFieldName.
            Assert.Equal("custbody_wo_color", workOrderHeader.FieldName);
            Assert.Empty(IntegratorCache.GetMappedProperties(Bikes, NsRecordType.estimate, true));
        }

        [Fact]
        public void GetMappedProperties_KeepsWhatItReadUntilExpired()
        {
            Db.Exec("INSERT INTO dbo.CT_CRMProp (PublishSetID, PropID, NsItemFieldName) VALUES (3, 'ERP_Weight', 'weight'); INSERT INTO dbo.CT_CatProp VALUES (3, 'ERP_Weight')");
            // The test expects this assignment not to show on the next read, and the row inserted
            // afterwards to stay unseen until the cache expires.
            IntegratorCache.GetMappedProperties(Bikes, NsRecordType.inventoryItem, false).Single().Value = "changed";
            Db.Exec("INSERT INTO dbo.CT_CRMProp (PublishSetID, PropID, NsItemFieldName) VALUES (3, 'ERP_Depth', 'depth'); INSERT INTO dbo.CT_CatProp VALUES (3, 'ERP_Depth')");

            var cached = IntegratorCache.GetMappedProperties(Bikes, NsRecordType.inventoryItem, false).Single();
            IntegratorCache.ExpireMappedProperties();
            var reloaded = IntegratorCache.GetMappedProperties(Bikes, NsRecordType.inventoryItem, false);

            Assert.Equal(("weight", null), (cached.FieldName, cached.Value));
            Assert.Equal(new[] { "depth", "weight" }, reloaded.Select(p => p.FieldName).OrderBy(f => f));
        }

        [Fact]
        public void GetContextProperties_ReadsFieldsPerEntityUntilExpired()
        {
            Db.Exec("INSERT INTO dbo.ContextPropField VALUES ('salesOrder', 'terms'), ('salesOrder', 'memo'), ('customer', 'email')");

            // Names are expected sorted. A lookup by entity name that differs only in case returns
            // the very same list, and a later insert shows up only after ExpireContextProperties.
            var fields = IntegratorCache.GetContextProperties("salesOrder");
            Db.Exec("INSERT INTO dbo.ContextPropField VALUES ('salesOrder', 'shipDate')");

            Assert.Equal(new[] { "memo", "terms" }, fields);
            Assert.Same(fields, IntegratorCache.GetContextProperties("SALESORDER"));
            Assert.Empty(IntegratorCache.GetContextProperties("estimate"));
            IntegratorCache.ExpireContextProperties();
            Assert.Equal(new[] { "memo", "shipDate", "terms" }, IntegratorCache.GetContextProperties("salesOrder"));
        }

        [Fact]
        public void GetMappedAndContextProperties_AnswerWhileAnotherThreadExpiresThem()
        {
            Db.Exec("INSERT INTO dbo.ContextPropField VALUES ('salesOrder', 'terms')");
            // The flag is read and written with Volatile so that the loop sees the stop signal.
            // Join waits for the thread to finish before the next test resets the caches.
            var expiring = true;
            var expirer = new Thread(() =>
            {
                while (Volatile.Read(ref expiring))
                {
                    IntegratorCache.ExpireMappedProperties();
                    IntegratorCache.ExpireContextProperties();
                }
            });
            expirer.Start();
            try
            {
                // Five hundred rounds give the threads many chances to interleave. Each read must
                // still return full data when an expire lands mid-read.
                for (var i = 0; i < 500; i++)
                {
                    Assert.Empty(IntegratorCache.GetMappedProperties(Bikes, NsRecordType.salesOrder, true));
                    Assert.Equal(new[] { "terms" }, IntegratorCache.GetContextProperties("salesOrder"));
                }
            }
            finally
            {
                Volatile.Write(ref expiring, false);
                expirer.Join();
            }
        }
    }
}
