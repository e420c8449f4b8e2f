namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Represents an item in a list.
    /// </summary>
    public class NsListValue
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value identifier.
        /// </summary>
        public long ValueId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NsListValue"/> class.
        /// </summary>
        public NsListValue()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NsListValue"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="valueId">The value identifier.</param>
        public NsListValue(string name, long valueId)
        {
            Name = name;
            ValueId = valueId;
        }
    }
}
