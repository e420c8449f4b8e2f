using Renlerio.MPC.Common.Integration.PropertyMappings.Objects;

namespace Renlerio.NetSuite.Core
{
    using System;

    using Renlerio.MPC.Common.Integration.NetSuite;

    /// <summary>
    /// Encapsulates data required for extensions.
    /// </summary>
    public class NsContext
    {
        private NsRecord _nsRecord;

        public NsContext(INetSuiteIdentifier nsIdentifier, NsEntityIdentifier entityIdentifier)
        {
            NsIdentifier = nsIdentifier;
            EntityIdentifier = entityIdentifier;
        }

        public INetSuiteIdentifier NsIdentifier { get; }

        /// <summary>
        /// Gets the record. It may only be set once.
        /// </summary>
        public NsRecord NsRecord
        {
            get
            {
                return _nsRecord;
            }

            set
            {
                // Write-once: a second set throws even when the value is the same or null was
                // first assigned.
                if (_nsRecord != null)
                {
                    throw new Exception("You may only set NSRecord once. Create a new NSRecord object if you need to create a new record reference.");
                }

                _nsRecord = value;
            }
        }

        /// <summary>
        /// Gets a reference to the entity whose being pushed out
        /// to NetSuite. This object allow the Extension to make additional
        /// gets/updates.
        /// </summary>
        /// <value>
        /// The current record.
        /// </value>
        public NsEntityIdentifier EntityIdentifier { get; }
    }

}
