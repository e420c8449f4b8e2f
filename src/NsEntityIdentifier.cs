/*
 * Immutable pair of a NetSuite record type and its internal id, both fixed at construction.
 */
namespace Renlerio.NetSuite.Core
{
    public sealed class NsEntityIdentifier
    {
        public NsEntityIdentifier(NsRecordType recordType, string internalId)
        {
            RecordType = recordType;
            InternalId = internalId;
        }

        public NsRecordType RecordType { get; }
        public string InternalId { get; }
    }
}
