namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Base reference to a NetSuite record or list value.
    /// </summary>
    public abstract class NsBaseRef
    {
        protected NsBaseRef(NsRecordType recordType, string internalId, string externalId, string name)
        {
            RecordType = recordType;
            InternalId = internalId;
            ExternalId = externalId;
            Name = name;
        }

        public NsRecordType RecordType { get; private set; }

        /// <summary>
        /// Gets or sets the internal id; settable as the API's references are.
        /// </summary>
        public string InternalId { get; set; }

        public string ExternalId { get; private set; }

        public string Name { get; private set; }
    }
}
