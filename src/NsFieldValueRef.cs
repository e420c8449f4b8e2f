namespace Renlerio.NetSuite.Core
{
    using System;

    /// <summary>
    /// A custom field holding one value, addressed by internal id or script id.
    /// </summary>
    public sealed class NsFieldValueRef : NsMultiFieldRef
    {
        private object _value;

        public NsFieldValueRef(string internalId, string scriptId, Type valueType, object value, NsPropType propType) : base(internalId)
        {
            ScriptId = scriptId;
            ValueType = valueType;
            _value = value;
            PropType = propType;
        }

        public string ScriptId { get; private set; }

        public Type ValueType { get; private set; }

        public NsPropType PropType { get; private set; }

        /// <summary>
        /// Gets or sets the value; setting it raises PropertyChanged.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }
    }
}
