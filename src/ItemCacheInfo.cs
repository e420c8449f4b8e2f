namespace Renlerio.NetSuite.Core
{
    using Renlerio.Common.Utility;
    using Renlerio.MPC.Common.Integration.NetSuite;

    /// <summary>
    /// Holds the external id and creation status of non-host created items cached.
    /// </summary>
    public class ItemCacheInfo
    {
        /// <summary>
        /// Keyed by field name, case-insensitively, so a later lookup of a mapped field ignores
        /// casing.
        /// </summary>
        private readonly CaseInsensitiveDictionary<NsMappedProperty> _mappedProperties;

        private readonly NsRecordType _itemType;

        /// <summary>
        /// Gets or sets flag that indicates if the item was created by Axis.
        /// </summary>
        public bool Created { get; set; }

        /// <summary>
        /// Gets or sets item external id.
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Gets or sets the item's internal id.
        /// </summary>
        public string InternalId { get; set; }

        public CaseInsensitiveDictionary<NsMappedProperty> MappedProperties => _mappedProperties;

        public NsRecordType ItemType => _itemType;

        /// <summary>
        /// Keeps the dictionary reference it is given; later changes by the caller show through
        /// MappedProperties.
        /// </summary>
        public ItemCacheInfo(CaseInsensitiveDictionary<NsMappedProperty> mappedProperties, NsRecordType itemType)
        {
            _mappedProperties = mappedProperties;
            _itemType = itemType;
        }
    }
}
