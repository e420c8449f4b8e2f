namespace Renlerio.NetSuite.Core
{
    using Common.Utility;

    /// <summary>
    /// Generic record object.
    /// </summary>
    public sealed class NsRecord : NsObjectBase
    {
        /// <summary>
        /// Rebuilt from _properties on every read of FlatProperties, so it never holds stale
        /// entries but is cleared by each access.
        /// </summary>
        private readonly CaseInsensitiveDictionary<NsProperty> _flatProperties = new CaseInsensitiveDictionary<NsProperty>();

        /// <summary>
        /// Initialize a new instance of this class.
        /// </summary>
        /// <param name="baseRef">The BaseRef of the record.</param>
        /// <param name="originalRecord">The original record object.</param>
        public NsRecord(NsBaseRef baseRef, object originalRecord)
        {
            RecordRef = baseRef;
            OriginalRecord = originalRecord;
        }

        /// <summary>
        /// Get the NsBaseRef info of this record.
        /// </summary>
        public NsBaseRef RecordRef { get; private set; }

        /// <summary>
        /// Get the original record object.
        /// </summary>
        public object OriginalRecord { get; private set; }

        /// <summary>
        /// Property dictionary containing flattened out properties.
        /// </summary>
        public CaseInsensitiveDictionary<NsProperty> FlatProperties
        {
            get
            {
                RefreshFlatProperties();
                return _flatProperties;
            }
        }

        /// <summary>
        /// Nested keys are joined with "/", so "itemList" holding "item" produces the key
        /// "itemList/item". A flattened key that repeats an existing one makes Add throw.
        /// </summary>
        public void RefreshFlatProperties()
        {
            _flatProperties.Clear();
            foreach (var prop in _properties)
            {
                _flatProperties.Add(prop.Key, prop.Value);
                // add on the nest value too
                if (prop.Value.Value is NsObject)
                {
                    flattenNsObject(prop.Key + "/", prop.Value.Value as NsObject);
                }
            }
        }

        /// <summary>
        /// Recurses through every level of NsObject nesting, with no depth limit. A nested object
        /// that contains itself would never terminate.
        /// </summary>
        private void flattenNsObject(string parentKey, NsObject nsObject)
        {
            foreach (var prop in nsObject.Properties)
            {
                _flatProperties.Add(parentKey + prop.Key, prop.Value);
                // add on the nest value too
                if (prop.Value.Value is NsObject)
                {
                    flattenNsObject(parentKey + prop.Key + "/", prop.Value.Value as NsObject);
                }
            }
        }
    }
}
