namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Reference to a value of a custom list, or to a record, as held by list fields.
    /// </summary>
    public sealed class NsListOrRecordRef : NsBaseRef
    {
        /// <summary>
        /// Initialize a new instance; an empty or unknown record type name gives customList.
        /// </summary>
        public NsListOrRecordRef(string valueId, string name, string externalId, string scriptId, string typeId, string recordTypeName)
            : base(recordTypeName.GetNsRecordType(NsRecordType.customList), valueId, externalId, name)
        {
            ScriptId = scriptId;
            TypeId = typeId;
        }

        public string ScriptId { get; private set; }

        /// <summary>
        /// Gets the internal id of the list or record type the value belongs to.
        /// </summary>
        public string TypeId { get; private set; }

        /// <summary>
        /// Gets the referenced value's id.
        /// </summary>
        public string ValueId
        {
            get { return InternalId; }
        }

        /// <summary>
        /// Gets or sets the referenced value's id.
        /// </summary>
        public string Value
        {
            get { return InternalId; }
            set { InternalId = value; }
        }
    }
}
