namespace Renlerio.NetSuite.Core
{
    using System;
    using System.ComponentModel;
    using MPC.Common.Integration.NetSuite;

    /// <summary>
    /// Object wrapper for NetSuite properties.
    /// </summary>
    public sealed class NsProperty
    {
        #region Member Variables

        private object _value;
        private bool _isChanged;
        private string _customTypeInternalId;
        private string _valueTypeId;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of this type.
        /// </summary>
        public NsProperty(NsPropType properType, string name, object value = null)
        {
            // The value given here does not set IsChanged. Only the Value setter, MarkAsChanged,
            // or a PropertyChanged event from the value does.
            PropType = properType;
            Name = name;
            _value = value;

            // Values that raise PropertyChanged mark this property as changed when they are edited
            // in place. A value assigned later through Value is not subscribed.
            var changeHelper = this._value as INotifyPropertyChanged;
            if (changeHelper != null)
            {
                changeHelper.PropertyChanged += valuePropertyChanged;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the name of this property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of this property.
        /// </summary>
        public NsPropType PropType {get; private set; }

        /// <summary>
        /// Return whether this property has been changed.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
        }

        /// <summary>
        /// Return the customTypeInternalId Value
        /// </summary>
        public string CustomTypeInternalId
        {
            get
            {
                return _customTypeInternalId;
            }
            private set
            {
                _customTypeInternalId = value;
            }
        }

        /// <summary>
        /// Return the ValueTypeID value
        /// </summary>
        public string ValueTypeId
        {
            get
            {
                return _valueTypeId;
            }
            private set
            {
                _valueTypeId = value;
            }
        }

        /// <summary>
        /// Get or set the property value.
        /// </summary>
        public object Value
        {
            // Any assignment marks the property as changed, even when the new value equals the old
            // one.
            set
            {
                _value = value;
                _isChanged = true;
            }
            get { return _value; }
        }

        /// <summary>
        /// Convenience property to get the value of type NsObject.
        /// </summary>
        public NsObject NsObjectValue
        {
            get { return _value as NsObject; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Mark the property as changed.
        /// </summary>
        public void MarkAsChanged()
        {
            _isChanged = true;
        }

        /// <summary>
        /// Mark the property as unchanged.
        /// </summary>
        public void MarkAsUnchanged()
        {
            _isChanged = false;
        }

        /// <summary>
        /// Get the string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return (Name != null) ? "NsProperty: " + Name + ", " + PropType.ToString() + " = " + (_value != null ? _value.ToString() : "null") : base.ToString();
        }

        #endregion

        #region Event Handlers

        private void valuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _isChanged = true;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Create an NsProperty from the specified mapped property.
        /// </summary>
        public static NsProperty FromNsMappedProperty(NsMappedProperty mappedProperty, NsVersion version)
        {
            // Throws if HostEntityType is not an NsPropType name. Returns null when the string
            // value cannot be converted to that type.
            NsPropType temp = (NsPropType)Enum.Parse(typeof(NsPropType), mappedProperty.HostEntityType);

            object nsValue = mappedProperty.Value.ConvertStringToNsPropType(temp);
            if (nsValue == null)
            {
                return null;
            }

            string internalId = null;
            string fieldName = null;
            // For Ns2012_2 and Ns2013_1 the reference is keyed by internal id. For every other
            // version it is keyed by field name, and the other field stays null.
            switch (version)
            {
                case NsVersion.Ns2012_2:
                case NsVersion.Ns2013_1:
                    internalId = mappedProperty.InternalId;
                    break;
                default:
                    fieldName = mappedProperty.FieldName;
                    break;
            }

            // A mapped property that has an internal id is wrapped as a field reference, and its
            // PropType becomes NsFieldRef whatever the parsed type was.
            if (!string.IsNullOrEmpty(mappedProperty.InternalId))
            {
                if (temp == NsPropType.NsFieldRef)
                {
                    nsValue = new NsFieldListRef(internalId, fieldName, new[] {new NsListOrRecordRef(mappedProperty.Value, string.Empty, string.Empty, string.Empty, mappedProperty.ValueTypeId, string.Empty)});
                }
                else
                {
                    nsValue = new NsFieldValueRef(internalId, fieldName, nsValue.GetType(), nsValue, temp);
                }
                temp = NsPropType.NsFieldRef;
            }

            var resultProperty = new NsProperty(temp, mappedProperty.FieldName, nsValue);
            resultProperty.ValueTypeId = mappedProperty.ValueTypeId;
            resultProperty.CustomTypeInternalId = mappedProperty.InternalId;

            return resultProperty;
        }

        #endregion
    }
}
