namespace Renlerio.NetSuite.Core
{
    using Common.Utility;

    /// <summary>
    /// Generic container for a nested NetSuite object, such as a list or one of its lines.
    /// </summary>
    public sealed class NsObject : NsObjectBase
    {
        public NsObject()
        {
        }

        /// <summary>
        /// Initialize a new instance holding the given properties dictionary itself.
        /// </summary>
        public NsObject(CaseInsensitiveDictionary<NsProperty> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Gets the line's configured line number (Globals.CustColumnName_LineNumber), or 0.
        /// </summary>
        public long getLineNumber()
        {
            var value = getCustomColumnValue(Globals.CustColumnName_LineNumber);
            return value != null ? System.Convert.ToInt64(value) : 0;
        }

        /// <summary>
        /// Gets the line's nested line number (Globals.CustColumnName_NestedLineNumber), or null.
        /// </summary>
        public string getNestedLineNumber()
        {
            return getCustomColumnValue(Globals.CustColumnName_NestedLineNumber)?.ToString();
        }

        /// <summary>
        /// Gets the line's configured record id (Globals.CustColumnName_RecordId), or null.
        /// </summary>
        public string getRecordId()
        {
            return getCustomColumnValue(Globals.CustColumnName_RecordId)?.ToString();
        }

        private object getCustomColumnValue(string columnName)
        {
            var value = GetCustomFieldPropertyByName(columnName)?.Value;
            var fieldValueRef = value as NsFieldValueRef;
            return fieldValueRef != null ? fieldValueRef.Value : value;
        }
    }
}
