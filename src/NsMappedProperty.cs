namespace Renlerio.NetSuite.Core
{
    using System;

    using Renlerio.Common;

    /// <summary>
    /// An NS field that maps from/to an Axis attribute.
    /// </summary>
    public sealed class NsMappedProperty : ICloneable
    {
        /// <summary>
        /// The guid designated in the API mappings UI.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The name of the custom field that NetSuite uses.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// This is the SubEntity.LookIn (SearchType registered in NetSuite's core system
        /// which maps to our "HostEntityType"). It dictates whether or not the custom
        /// field is a string/decimal (HostObject) or a listRef (CustomList, ie an enumeration list).
        /// </summary>
        public string HostEntityType { get; set; }

        /// <summary>
        /// Internal id of the custom field in NS.
        /// </summary>
        public string InternalId { get; set; }

        /// <summary>
        /// For list types, the ID of the value.
        /// </summary>
        public string ValueTypeId { get; set; }

        /// <summary>
        /// The value to set on the item on the Sales Order.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return $"NsMappedProperty: Id={Id}, FieldName={FieldName}, HostEnitityType={HostEntityType}, InternalId={InternalId}, ValueTypeId={ValueTypeId}, Value={Value}";
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Shallow copy; every member is a string, so the copy can be changed on its own.
            return MemberwiseClone();
        }
    }
}
