namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Represents a search filter to NetSuite.
    /// </summary>
    public class NsSearchFilter
    {
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the criteria.
        /// </summary>
        /// <value>
        /// The criteria.
        /// </value>
        public string Criteria { get; set; }

        public bool IsContainsSearch
        {
            get
            {
                // True only for "*text*"; a single "*" also qualifies since it both starts and
                // ends with '*'.
                return !string.IsNullOrEmpty(Criteria) && Criteria.StartsWith("*") && Criteria.EndsWith("*");
            }
        }

        public char[] searchOperators = { '*' };

        public string SearchValue
        {
            get
            {
                if (string.IsNullOrEmpty(Criteria))
                    return Criteria;

                // Strips every leading and trailing '*', so "**abc*" yields "abc".
                return Criteria.Trim(searchOperators);
            }
        }
    }
}
