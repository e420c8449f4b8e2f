namespace Renlerio.NetSuite.Core
{
    public class NsRoleRef
    {
        public NsRoleRef(string internalId, string name)
        {
            InternalId = internalId;
            Name = name;
        }

        public string InternalId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
    }
}
