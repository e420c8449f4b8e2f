namespace Renlerio.NetSuite.Core
{
    using System;
    using System.Linq;
    using Common.Utility;
    using MPC.Common.Integration.NetSuite;

    /// <summary>
    /// Base container class for NetSuite record or object data.
    /// </summary>
    public abstract class NsObjectBase
    {
        /// <summary>
        /// Keys are matched without regard to case, so "Item" and "item" address the same property
        /// in every getter and setter below.
        /// </summary>
        protected CaseInsensitiveDictionary<NsProperty> _properties = new CaseInsensitiveDictionary<NsProperty>();

        private const string CustomFieldListProp = "customFieldList";

        #region Properties

        /// <summary>
        /// Get the properties contained in this object.
        /// </summary>
        public CaseInsensitiveDictionary<NsProperty> Properties
        {
            get { return _properties; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a property to the object.
        /// </summary>
        public void Add(NsProperty property)
        {
            // Replacing an existing entry marks the incoming property as changed, so a re-added
            // name is always sent as an update. A first-time add keeps whatever change state the
            // property already had.
            if (_properties.ContainsKey(property.Name))
            {
                _properties[property.Name] = property;
                _properties[property.Name].MarkAsChanged();
            }
            else
            {
                _properties.Add(property.Name, property);
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue both when the property is absent and when its value cannot be
        /// converted, so callers cannot tell the two cases apart.
        /// </summary>
        public DateTime GetDateTime(string propertyName)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp == null)
            {
                return DateTime.MinValue;
            }

            try
            {
                return Convert.ToDateTime(configLineNoProp.Value);
            }
            catch 
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads the "item" property and returns its internal id only when the value is an
        /// NsRecordRef. Any other case yields an empty string, never null.
        /// </summary>
        public string GetItemId()
        {
            NsProperty itemProp = null;
            Properties.TryGetValue("item", out itemProp);
            NsRecordRef recRef = itemProp != null ? itemProp.Value as NsRecordRef : null;
            if (recRef != null)
            {
                return recRef.InternalId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the other typed getters, this one returns null rather than a default when the
        /// property or its value is missing.
        /// </summary>
        public string GetString(string propertyName)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp == null || configLineNoProp.Value == null)
            {
                return null;
            }

            return configLineNoProp.Value.ToString();
        }

        /// <summary>
        /// Missing and unconvertible values both come back as false. A null value also converts to
        /// false.
        /// </summary>
        public bool GetBoolean(string propertyName)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp == null)
            {
                return false;
            }

            try
            {
                return Convert.ToBoolean(configLineNoProp.Value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Missing or unconvertible values give 0, so a stored zero cannot be told from an absent
        /// field.
        /// </summary>
        public double GetDouble(string propertyName)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToDouble(configLineNoProp.Value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Conversion rounds fractional values, for example a Double 2.5 gives 2. Overflow and
        /// format errors fall back to 0.
        /// </summary>
        public long GetLong(string propertyName)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToInt64(configLineNoProp.Value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Get the NsRecordRef property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public NsRecordRef GetNsRecordRef(string propertyName)
        {
            var nsRecRef = this[propertyName];

            if (nsRecRef == null)
            {
                return null;
            }

            return nsRecRef.Value as NsRecordRef;
        }

        /// <summary>
        /// Get the NsCustomRecordRef property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public NsCustomRecordRef GetNsCustomRecordRef(string propertyName)
        {
            var nsRecRef = this[propertyName];

            if (nsRecRef == null)
            {
                return null;
            }

            return nsRecRef.Value as NsCustomRecordRef;
        }

        /// <summary>
        /// Get the NsObject property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public NsObject GetNsObject(string propertyName)
        {
            var nsObject = this[propertyName];

            if (nsObject == null || nsObject.Value == null)
            {
                return null;
            }

            return nsObject.Value as NsObject;
        }

        /// <summary>
        /// Looks only inside the nested "customFieldList" object and never at top-level properties.
        /// Returns null when the list or the field is absent.
        /// </summary>
        public NsProperty GetCustomFieldPropertyByName(string propertyName)
        {
            NsProperty customFieldList = this[CustomFieldListProp];
            if (customFieldList != null && customFieldList.NsObjectValue != null)
            {
                NsProperty custComboBoxProp = null;
                customFieldList.NsObjectValue.Properties.TryGetValue(propertyName, out custComboBoxProp);
                if (custComboBoxProp == null)
                {
                    return null;
                }
                return custComboBoxProp;
            }

            return null;
        }

        /// <summary>
        /// Creates "customFieldList" on first use. It is created through Add, so the new list
        /// property starts out unchanged. An existing field of the same name is replaced in the
        /// nested dictionary without being marked as changed.
        /// </summary>
        public void SetCustomFieldProperty(NsProperty property)
        {
            NsProperty customFieldList = this[CustomFieldListProp];
            if (customFieldList == null)
            {
                customFieldList = new NsProperty(NsPropType.NsObject, CustomFieldListProp, new NsObject());
                Add(customFieldList);
            }

            if (customFieldList != null && customFieldList.NsObjectValue != null)
            {
                NsProperty custComboBoxProp = null;
                customFieldList.NsObjectValue.Properties.TryGetValue(property.Name, out custComboBoxProp);
                if (custComboBoxProp != null)
                {
                    customFieldList.NsObjectValue.Properties[property.Name] = property;
                }
                else
                {
                    customFieldList.NsObjectValue.Properties.Add(property.Name, property);
                }
            }
        }

        /// <summary>
        /// Get the NsFieldValueRef property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public NsFieldValueRef GetNsFieldValueRef(string propertyName)
        {
            var nsFieldValueRef = this[propertyName];

            if (nsFieldValueRef == null)
            {
                return null;
            }

            return nsFieldValueRef.Value as NsFieldValueRef;
        }

        /// <summary>
        /// Get the NsFieldListRef property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public NsFieldListRef GetNsFieldListRef(string propertyName)
        {
            var nsFieldRef = this[propertyName];

            if (nsFieldRef == null)
            {
                return null;
            }

            return nsFieldRef.Value as NsFieldListRef;
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetDateTime(string propertyName, DateTime value)
        {
            // All Set* methods below only update a property that already exists with the matching
            // PropType. Otherwise they do nothing, and they never add a property.
            var configLineNoProp = this[propertyName];

            if (configLineNoProp != null && configLineNoProp.PropType == NsPropType.DateTime)
            {
                configLineNoProp.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetString(string propertyName, string value)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp != null && configLineNoProp.PropType == NsPropType.String)
            {
                configLineNoProp.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetBoolean(string propertyName, bool value)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp != null && configLineNoProp.PropType == NsPropType.Boolean)
            {
                configLineNoProp.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetDouble(string propertyName, double value)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp != null && configLineNoProp.PropType == NsPropType.Double)
            {
                configLineNoProp.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetLong(string propertyName, long value)
        {
            var configLineNoProp = this[propertyName];

            if (configLineNoProp != null && configLineNoProp.PropType == NsPropType.Long)
            {
                configLineNoProp.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetNsRecordRef(string propertyName, NsRecordRef value)
        {
            var nsRecRef = this[propertyName];

            if (nsRecRef != null && nsRecRef.PropType == NsPropType.NsRecordRef)
            {
                nsRecRef.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetNsCustomRecordRef(string propertyName, NsCustomRecordRef value)
        {
            // The type check is against NsRecordRef, not a separate custom-ref type, so this only
            // writes into a property created as NsRecordRef.
            var nsRecRef = this[propertyName];

            if (nsRecRef != null && nsRecRef.PropType == NsPropType.NsRecordRef)
            {
                nsRecRef.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetNsObject(string propertyName, NsObject value)
        {
            var nsObject = this[propertyName];

            if (nsObject != null && nsObject.PropType == NsPropType.NsObject)
            {
                nsObject.Value = value;
            }
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetNsFieldValueRef(string propertyName, NsFieldValueRef value)
        {
            var nsFieldValueRef = this[propertyName];

            // After the in-place update, Add always runs and replaces the entry with a new
            // NsFieldRef property marked as changed. This means the value is set even when the
            // name was absent or held another type.
            if (nsFieldValueRef != null && nsFieldValueRef.PropType == NsPropType.NsFieldRef)
            {
                nsFieldValueRef.Value = value;
            }
            Add(new NsProperty(NsPropType.NsFieldRef, propertyName, value));
        }

        /// <summary>
        /// Set the value of the property with the specified name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public void SetNsFieldListRef(string propertyName, NsFieldListRef value)
        {
            var nsFieldListRef = this[propertyName];

            // Same pattern as SetNsFieldValueRef: Add always runs, so the property ends up as a
            // changed NsFieldRef whatever was there before.
            if (nsFieldListRef != null && nsFieldListRef.PropType == NsPropType.NsFieldRef)
            {
                nsFieldListRef.Value = value;
            }
            Add(new NsProperty(NsPropType.NsFieldRef, propertyName, value));
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Get the NsProperty at the specified index in this object's collection of properties.
        /// </summary>
        /// <param name="index">Index (zero based).</param>
        /// <returns>The NsProperty.</returns>
        public NsProperty this[int index]
        {
            get
            {
                // Position follows the dictionary's key enumeration order, and the key array is
                // rebuilt on every call, so each indexed access is O(n).
                var keys = _properties.Keys.ToArray();

                if (index > -1 && index < keys.Length)
                {
                    var key = keys[index];
                    return _properties[key];
                }

                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Get the NsProperty in this object's collection of properties by key.
        /// </summary>
        /// <param name="key">The key of the NsProperty.</param>
        /// <returns>The NsProperty.</returns>
        public NsProperty this[string key]
        {
            get
            {
                // Returns null for an unknown key instead of throwing, which is what every getter
                // above relies on.
                if (_properties.ContainsKey(key))
                {
                    return _properties[key];
                }

                return null;
            }
        }

        #endregion
    }
}
