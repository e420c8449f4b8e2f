namespace Renlerio.NetSuite.Core
{
    using System.Collections.Generic;

    /// <seealso cref="Renlerio.NetSuite.Core.NsObjectBase" />
    public sealed class NsList : NsObjectBase
    {
        /// <summary>
        /// Get a reference to the list. Usually you won't look at this value.
        /// When saving the record to NetSuite, if this property
        /// is set, the list will be saved.
        /// </summary>
        public NsListOrRecordRef ListRef { get; private set; }

        private readonly List<NsListValue> _values = new List<NsListValue>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NsList"/> class.
        /// </summary>
        /// <param name="listRef">The list reference.</param>
        public NsList(NsListOrRecordRef listRef)
        {
            ListRef = listRef;
        }

        /// <summary>
        /// Gets the list of values already in the list.
        /// </summary>
        public List<NsListValue> Values { get { return _values; } }
    }
}
