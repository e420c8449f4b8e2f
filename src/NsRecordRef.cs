namespace Renlerio.NetSuite.Core
{
    using System;

    /// <summary>
    /// Specialized record type for record references.
    /// </summary>
    public sealed class NsRecordRef : NsBaseRef
    {
        /// <summary>
        /// Initialize a new instance of this class.
        /// </summary>
        public NsRecordRef(NsRecordType recordType, string internalId = null, string externalId = null, string name = null) 
            : base(recordType, internalId, externalId, name) {}

        /// <summary>
        /// Get the underlying record object.
        /// </summary>
        public NsRecord Record { get; private set; }

        /// <summary>
        /// Get whether the complete object has been loaded.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Load the underlying record object.
        /// </summary>
        public void Load(INsServiceProxy proxy)
        {
            // IsLoaded becomes true even if the proxy returns null.
            Record = proxy.Load(this);
            IsLoaded = true;
        }

        public override string ToString()
        {
            return String.Format("NsRecordRef: {0}[{1}]", RecordType, InternalId);
        }
    }
}
