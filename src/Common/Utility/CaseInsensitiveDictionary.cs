namespace Renlerio.Common.Utility
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Dictionary with string keys compared without regard to case. Entries enumerate in the order
    /// they were added, as long as none is removed; replacing a value keeps its place and Clear
    /// starts the order afresh.
    /// </summary>
    public class CaseInsensitiveDictionary<T> : Dictionary<string, T>
    {
        public CaseInsensitiveDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
