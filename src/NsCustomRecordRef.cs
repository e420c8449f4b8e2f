namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Reference to a custom record.
    /// </summary>
    public sealed class NsCustomRecordRef : NsBaseRef
    {
        public NsCustomRecordRef(string internalId, string externalId = null, string name = null)
            : base(NsRecordType.customRecord, internalId, externalId, name)
        {
        }
    }
}
