/*
 * Checks that the service factory loads the proxy type for the credential's API version, and that
 * a record ref can load a record saved through that proxy.
 */
using System;
using System.Data;
using Renlerio.MPC.Common.Integration.NetSuite;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class ServiceProxyTests
    {
        [Fact]
        public void CreateServiceProxy_LoadsTheProxyForTheIdentifiersVersion()
        {
            var credential = Samples.Credential(NsVersion.v2016_2);

            var proxy = NsServiceFactory.CreateServiceProxy(credential);

            // Only the start of the assembly-qualified name is compared. v2019_1 is expected to
            // have no proxy and throw VersionNotFoundException.
            Assert.Equal(Globals.ProxyVersionType_Ns, proxy.GetType().AssemblyQualifiedName.Substring(0, Globals.ProxyVersionType_Ns.Length));
            Assert.Same(credential, proxy.Credential);
            Assert.Throws<VersionNotFoundException>(() => NsServiceFactory.CreateServiceProxy(Samples.Credential(NsVersion.v2019_1)));
            Assert.Throws<ArgumentNullException>(() => NsServiceFactory.CreateServiceProxy(null));
        }

        [Fact]
        public void NsRecordRef_LoadsTheSavedRecord()
        {
            var proxy = NsServiceFactory.CreateServiceProxy(Samples.Credential(NsVersion.Ns2013_1));
            var item = proxy.CreateRecord(NsRecordType.inventoryItem);
            item.SetString("itemId", "SPOKE");
            var saved = proxy.Save(item);
            // A new, unloaded ref is built from the saved InternalId, so Load must fetch the
            // record through the proxy.
            var recordRef = new NsRecordRef(NsRecordType.inventoryItem, saved.InternalId);

            recordRef.Load(proxy);

            Assert.True(recordRef.IsLoaded);
            Assert.Equal("SPOKE", recordRef.Record.GetString("itemId"));
            Assert.Equal(saved.InternalId, recordRef.Record.RecordRef.InternalId);
        }
    }
}
