/*
 * Builds sets of mapped NetSuite properties from outbound mapping definitions and configuration
 * values, then writes those values onto NetSuite objects or plain objects. The two builders load
 * the mappings for a series and record type, look up each mapped name in either an XML element's
 * hostheader children or a ConfigElement, and apply each mapping's missing-value rule: skip it,
 * throw, or use its default. Both pass the mapping's pipe-delimited RefEntityName to setTypeInfo
 * and both ignore the names in the shared excluded set. The resulting dictionaries feed
 * SetMappedProperties, which uses the internal id to choose between the custom field list and
 * ordinary properties, and sets any matching Specified flag.
 */
namespace Renlerio.NetSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using Renlerio.Common;
    using Renlerio.Common.Diagnostics;
    using Renlerio.Common.Utility;
    using Renlerio.MPC.Common.Integration.NetSuite;
    using Renlerio.MPC.Common.Integration.PropertyMappings;
    using Renlerio.MPC.Common.Integration.PropertyMappings.Objects;
    using Renlerio.NetSuite.Core.Config;

    public static class MappedPropertyHelper
    {
        /// <summary>
        /// These are name/id of properties that are specially 
        /// handled by code and cannot be mapped.
        /// </summary>
        private static HashSet<string> _excludedPropSet;

        /// <summary>
        /// Fills the excluded set once per process, before any member of the class is used.
        /// </summary>
        static MappedPropertyHelper()
        {
            // The comparer makes exclusion ignore case, so "erp_itemno" is skipped just like
            // "ERP_ItemNo".
            _excludedPropSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            _excludedPropSet.Add("ERP_ItemNo");
            _excludedPropSet.Add("ERP_InternalId");
            _excludedPropSet.Add("ERP_ProductType");
        }

        /// <summary>
        /// Gets the mapped field names (DB Table Column Names),
        /// Prop IDs (Attribute names in XML), DB data, parsed out from
        /// the config element passed in, for the given entity type.
        /// </summary>
        /// <param name="seriesId">The series.</param>
        /// <param name="configElem">The XML element, e.g. e.g. salesOrderReferenceCartHeader.</param>
        /// <param name="recordType">The entity type.</param>
        /// <returns>Collection of properties with only fields and data, no object types.</returns>
        public static CaseInsensitiveDictionary<NsMappedProperty> GetHeaderMappedPropertiesFromConfigXml(SeriesIdentifier seriesId, XElement configElem, NsRecordType recordType)
        {
            Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, "GetHeaderMappedProperties from xml called.");
            var propList = new CaseInsensitiveDictionary<NsMappedProperty>();
            // The record type's enum name is the entity type the mappings are stored under.
            string entityType = getEntityType(recordType);
            // Outbound NS mappings for this series and entity; no MappingKind is passed here,
            // unlike the top-level load in GetMappedPropertiesFromConfigElement.
            EntityMappings rootMappings = EntityMappingsUtil.LoadMappings(MappingDirectionFlags.Outbound, "NS", seriesId.SeriesId, entityType);
            // With no entity or no mapping list, the result is an empty dictionary rather than an
            // error.
            if ((rootMappings?.Entity?.Mappings) == null)
            {
                Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, $"No mappings found for {recordType}.");
                return propList;
            }

            foreach (var mp in rootMappings.Entity.Mappings)
            {
                // In this path the HostHeaderName serves as the element name to find, the property
                // Id and the dictionary key all at once.
                string name = mp.HostHeaderName;
                if (!_excludedPropSet.Contains(name))
                {
                    // The search stays below configElem, so the first hostheader child with this
                    // name in that element wins.
                    var mappedPropElem = configElem.XPathSelectElement(".//hostheader/" + name);
                    // Starts as the mapping's default so that a missing element with a
                    // MissingBehavior other than Skip or Throw still yields a property carrying
                    // that default.
                    string data = mp.DefaultValue;
                    if (mappedPropElem == null)
                    {
                        // it's not an error for a mapped property not to be defined in the config... 
                        // quote configuration may not vary by item category.
                        Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Did not find {recordType} mapped property {name} in config elem:\r\n{configElem}", "Mapped Prop Not Found");
                        // Skip drops the property from the result entirely, so later steps never
                        // see it.
                        if (mp.MissingBehavior == MissingBehavior.Skip)
                        {
                            continue;
                        }
                        if (mp.MissingBehavior == MissingBehavior.Throw)
                        {
                            throw new ArgumentException("Mapped Prop Not Found: " + name);
                        }
                    }
                    else
                    {
                        // A found element's text replaces the default, even when that text is
                        // empty.
                        data = mappedPropElem.Value;
                    }

                    Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Found/setting {recordType} mapped property {name}: {name} = \"{mappedPropElem?.Value}\"\r\nfrom:{mappedPropElem}", "Found Mapped Prop");
                    var nsProp = new NsMappedProperty();
                    nsProp.Id = name;
                    nsProp.FieldName = name;
                    nsProp.Value = data;
                    // Example: RefEntityName "A|12|7" gives HostEntityType "A", InternalId "12"
                    // and ValueTypeId "7".
                    setTypeInfo(nsProp, mp.RefEntityName);
                    // Keyed by the field name; the dictionary type makes later lookups ignore
                    // case.
                    propList.Add(nsProp.FieldName, nsProp);
                }
            }

            Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, "GetHeaderMappedProperties from xml finshed, returning.");
            return propList;
        }

        private static string getEntityType(NsRecordType recordType)
        {
            return recordType.ToString();
        }

        /// <summary>
        /// Splits type info on '|' and assigns the parts in order to HostEntityType, InternalId and
        /// ValueTypeId; parts that are absent leave those members as they were, and a null input
        /// changes nothing.
        /// </summary>
        private static void setTypeInfo(NsMappedProperty mappedProp, string typeInfo)
        {
            if (typeInfo == null)
            {
                return;
            }
            var parts = typeInfo.Split('|');
            // Split always returns at least one element, so HostEntityType is set whenever
            // typeInfo is not null, even to an empty string.
            if (parts.Length >= 1)
            {
                mappedProp.HostEntityType = parts[0];
            }
            if (parts.Length >= 2)
            {
                mappedProp.InternalId = parts[1];
            }
            if (parts.Length >= 3)
            {
                mappedProp.ValueTypeId = parts[2];
            }
        }

        /// <summary>
        /// Gets the mapped field names (DB Table Column Names),
        /// Prop IDs (Attribute names in XML), DB data, parsed out from
        /// the config element passed in, for the given entity type.
        /// </summary>
        /// <param name="seriesId">The series.</param>
        /// <param name="configElem">The XML element, e.g. e.g. salesOrderReferenceCartHeader.</param>
        /// <param name="recordType">The entity type.</param>
        /// <returns>Collection of properties with only fields and data, no object types.</returns>
        public static CaseInsensitiveDictionary<NsMappedProperty> GetMappedPropertiesFromConfigElement(SeriesIdentifier seriesId, ConfigElement configElement, NsRecordType recordType, NsRecordType? parentRecordType = null)
        {
            Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, "GetMappedProperties from config element called.");
            var propList = new CaseInsensitiveDictionary<NsMappedProperty>();
            var entityType = getEntityType(recordType);
            // The parent type selects between two lookups: with no parent, the entity's own
            // top-level mappings; with a parent, the parent's collection and reference entities
            // are searched for this entity type.
            var parentEntityType = parentRecordType.HasValue ? getEntityType(parentRecordType.Value) : null;
            if (parentEntityType == null)
            {
                // MappingKind.TopLevel limits the load to the entity's own top-level mappings.
                EntityMappings rootMappings = EntityMappingsUtil.LoadMappings(MappingDirectionFlags.Outbound, "NS", seriesId.SeriesId, entityType, MappingKind.TopLevel);
                if ((rootMappings?.Entity?.Mappings) != null)
                {
                    foreach (var mp in rootMappings.Entity.Mappings)
                    {
                        handleMappedOutboundProp(propList, mp, configElement, recordType);
                    }
                }
            }
            else
            {
                EntityMappings parentMappings = EntityMappingsUtil.LoadMappings(MappingDirectionFlags.Outbound, "NS", seriesId.SeriesId, parentEntityType);
                bool done = false;
                if ((parentMappings?.CollectionEntities) != null)
                {
                    // Every collection entity whose type matches is processed, because the loop
                    // does not break after the first match.
                    foreach (var collEntity in parentMappings.CollectionEntities)
                    {
                        if (collEntity.Type.AreEqual(entityType))
                        {
                            if ((collEntity.Mappings) != null && collEntity.Mappings.Any())
                            {
                                foreach (var mp in collEntity.Mappings)
                                {
                                    handleMappedOutboundProp(propList, mp, configElement, recordType);
                                }
                            }
                            // A matching collection entity ends the search even when it has no
                            // mappings, so the reference entities below are then never searched.
                            done = true;
                        }
                    }
                }

                // Only reached when no collection entity matched; the reference entities are then
                // searched depth first.
                if (!done)
                {
                    // quote line config may mean header prob at 2nd level. traverse the child ref entities.
                    if ((parentMappings?.ReferenceEntities) != null)
                    {
                        foreach (var refEntity in parentMappings.ReferenceEntities)
                        {
                            var done2 = handleReferenceEntity(propList, refEntity, configElement, recordType, entityType);
                            if (done2)
                            {
                                // The first reference tree that holds a match stops the search, so
                                // a later tree with the same type contributes nothing.
                                break;
                            }
                        }
                    }
                }
            }

            Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, "GetMappedProperties from config element finshed, returning.");
            return propList;
        }

        /// <summary>
        /// Depth-first search: a reference entity is checked before its children, and true is
        /// returned at the first entity whose type equals targetType, after its mappings have been
        /// added to props.
        /// </summary>
        private static bool handleReferenceEntity(CaseInsensitiveDictionary<NsMappedProperty> props, MappedReferenceEntity refEntity, ConfigElement configElement, NsRecordType recordType, string targetType)
        {
            if (refEntity.Type.AreEqual(targetType))
            {
                if ((refEntity.Mappings) != null)
                {
                    foreach (var mp in refEntity.Mappings)
                    {
                        handleMappedOutboundProp(props, mp, configElement, recordType);
                    }
                }

                // Returns true on a type match even with a null mapping list, which still stops
                // the search.
                return true;
            }

            if (refEntity.ReferenceEntities != null)
            {
                foreach (var re in refEntity.ReferenceEntities)
                {
                    var done = handleReferenceEntity(props, re, configElement, recordType, targetType);
                    if (done)
                    {
                        // Propagates the first success upward so that sibling branches are not
                        // searched.
                        return done;
                    }
                }
            }

            return false;
        }

        private static void handleMappedOutboundProp(CaseInsensitiveDictionary<NsMappedProperty> props, MappedOutboundProp outboundProp, ConfigElement configElement, NsRecordType recordType)
        {
            // The PropID is both the key read from the config element and the property Id, whereas
            // the result is keyed by TargetAttributeName.
            string name = outboundProp.PropID;
            if (_excludedPropSet.Contains(name))
            {
                return;
            }

            // A null result means the config element does not hold this property; only then does
            // the missing-value rule apply.
            var val = configElement[name];
            if (val == null)
            {
                Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Did not find {recordType} mapped property {name}", "Mapped Prop Not Found");
                if (outboundProp.MissingBehavior == MissingBehavior.Skip)
                {
                    return;
                }
                if (outboundProp.MissingBehavior == MissingBehavior.Throw)
                {
                    throw new ArgumentException("Mapped Prop Not Found: " + name);
                }
                // Any MissingBehavior other than Skip or Throw falls through to the mapping's
                // default value, which may itself be null.
                val = outboundProp.DefaultValue;
            }

            Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Found/setting {recordType} mapped property {name}: {outboundProp.TargetAttributeName} = \"{val}\"", "Found Mapped Prop");
            var nsProp = new NsMappedProperty();
            nsProp.Id = name;
            // TargetAttributeName becomes both the NetSuite field name and the result key, so two
            // mappings with the same target attribute land on the same key.
            nsProp.FieldName = outboundProp.TargetAttributeName;
            nsProp.Value = val;
            setTypeInfo(nsProp, outboundProp.RefEntityName);
            props.Add(nsProp.FieldName, nsProp);
        }

        /// <summary>
        /// Writes each mapped value into obj: properties carrying an internal id go into the
        /// object's customFieldList, and all others must already exist among obj's own properties,
        /// otherwise an ApplicationException stops the loop.
        /// </summary>
        public static void SetMappedProperties(NsObjectBase obj, CaseInsensitiveDictionary<NsMappedProperty> mappedProps, NsVersion version)
        {
            NsProperty fieldListProp;
            obj.Properties.TryGetValue("customFieldList", out fieldListProp);
            if (fieldListProp == null)
            {
                // When obj has no customFieldList, a detached property stands in; it is not added
                // to obj.Properties.
                fieldListProp = new NsProperty(NsPropType.Unknown, "customFieldsNotFound", null);
            }

            if (fieldListProp.Value == null)
            {
                // Gives the list an empty NsObject so that custom fields can be added to it.
                fieldListProp.Value = new NsObject();
            }

            var custFieldList = fieldListProp.Value as NsObject;
            foreach (var kvp in mappedProps)
            {
                Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Attempting to set mapped property: {kvp.Key}");
                bool justCreated = false;
                var mappedProp = kvp.Value;
                NsProperty nsProp = null;
                // A non-empty InternalId marks a custom field, which is looked up or created in
                // the custom field list instead of in obj.Properties.
                if (!string.IsNullOrEmpty(mappedProp.InternalId))
                {
                    // the node on the sales line...
                    custFieldList.Properties.TryGetValue(kvp.Key, out nsProp);
                    if (nsProp == null)
                    {
                        Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Prop not on sales line, attempting to create: {kvp.Key}");
                        // A newly built property already holds the mapped value, so justCreated
                        // skips the value conversion below.
                        nsProp = NsProperty.FromNsMappedProperty(mappedProp, version);
                        if (nsProp == null)
                        {
                            Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Prop {kvp.Key} could not be created because no value was provided or the value type could not be determined.");
                            // No property could be built from the mapping, so this entry is
                            // skipped without throwing and without setting a Specified flag.
                            continue;
                        }
                        custFieldList.Properties.Add(kvp.Key, nsProp);
                        justCreated = true;
                        Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Prop created: {kvp.Key}");
                    }
                }
                else
                {
                    if (obj.Properties.ContainsKey(kvp.Key))
                    {
                        nsProp = obj.Properties[kvp.Key];
                    }
                }

                if (nsProp == null)
                {
                    // Reached for an ordinary property missing from obj.Properties, so one unknown
                    // mapped name ends the whole call.
                    throw new ApplicationException($"mapped property not found: {kvp.Key}");
                }

                if (!justCreated)
                {
                    // Since we use the config make all new values are set, else create 
                    // the custom list ref that'll be needed when we save to NS...
                    var obj2 = nsProp.Value as NsFieldValueRef;
                    // Both casts are taken before branching; a list reference is checked first and
                    // wins over a field value reference.
                    var obj3 = nsProp.Value as NsFieldListRef;
                    if (obj3 != null)
                    {
                        if (obj3.List.Length > 0)
                        {
                            // An existing list keeps its first entry and only has that entry's
                            // value replaced; any further entries are left as they are.
                            obj3.List[0].Value = mappedProp.Value;
                        }
                        else
                        {
                            // An empty list gets a single entry holding the mapped value and the
                            // mapping's ValueTypeId, with the other fields empty.
                            obj3.AddItemList(new NsListOrRecordRef(mappedProp.Value, string.Empty, string.Empty, string.Empty, mappedProp.ValueTypeId, string.Empty));
                        }
                    }
                    else
                    {
                        if (obj2 != null)
                        {
                            // For a field value reference, the HostEntityType text must name an
                            // NsPropType member, since Enum.Parse throws on any other text.
                            var type = (NsPropType)Enum.Parse(typeof(NsPropType), mappedProp.HostEntityType);
                            obj2.Value = kvp.Value.Value.ConvertStringToNsPropType(type);
                        }
                        else
                        {
                            // Plain properties convert the string to the property's own declared
                            // PropType.
                            nsProp.Value = kvp.Value.Value.ConvertStringToNsPropType(nsProp.PropType);
                        }
                    }
                }
                NsProperty specifiedProp = null;
                // A companion "<key>Specified" property, for example "custbody5Specified" for
                // "custbody5", is set to true so that the value is marked as specified; only
                // obj.Properties is checked, even for custom fields.
                if (obj.Properties.ContainsKey(kvp.Key + "Specified"))
                {
                    specifiedProp = obj.Properties[kvp.Key + "Specified"];
                    specifiedProp.Value = true;
                }

                Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Set mapped property value {kvp.Key} \"{kvp.Value}\" -> \"{nsProp.Value}\" ({nsProp.PropType.ToString()}) (specified:{specifiedProp != null})", "Set Mapped Prop Value");
            }
        }

        /// <summary>
        /// Property-name based counterpart of the NsObjectBase overload, working on any object
        /// through its named properties.
        /// </summary>
        public static void SetMappedProperties(object obj, CaseInsensitiveDictionary<NsMappedProperty> mappedProps)
        {
            foreach (var kvp in mappedProps)
            {
                // A null type means obj has no property with this name, which throws before
                // anything is written.
                var propType = obj.GetPropertyValueType(kvp.Key);
                // Read before the set below, so the log line shows the value that was there
                // before.
                var val = obj.GetPropertyValue<object>(kvp.Key);
                if (propType == null)
                {
                    throw new ApplicationException($"{obj.GetType()} mapped property not found: {kvp.Key}");
                }

                // The mapped string is converted to the property's own type before being assigned.
                obj.SetPropertyValue(kvp.Key, kvp.Value.Value.ConvertStringToType(propType));
                // A companion Specified property is set to true only when reading it gives a
                // non-null value.
                var specifiedProp = obj.GetPropertyValue<object>(kvp.Key + "Specified");
                if (specifiedProp != null)
                {
                    obj.SetPropertyValue(kvp.Key + "Specified", true);
                }

                Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Set {obj.GetType()} mapped property value {kvp.Key} \"{kvp.Value.Value}\" -> \"{val}\" ({propType}) (specified:{specifiedProp != null})", "Set Mapped Prop Value");
            }
        }
    }
}
