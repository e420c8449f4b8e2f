// STAND-IN for NetSuite: this assembly replaces the NetSuite SDK proxy
// (Renlerio.NetSuite.Core.Sdk), which talks to a NetSuite account that can't be had here.
// It keeps records in memory, per proxy instance, and computes every answer from what was
// saved. Only the members this library calls are implemented; the others throw
// NotSupportedException.
namespace Renlerio.NetSuite.Core.Sdk
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renlerio.Common.Utility;

    /// <summary>
    /// In-memory NetSuite stand-in. Internal ids come from one counter for all record types.
    /// </summary>
    public sealed class NsServiceProxy : INsServiceProxy
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, NsRecord> _records = new Dictionary<string, NsRecord>();
        private int _lastId;

        public NsServiceCredential Credential { get; private set; }

        public void SetCredentials(NsServiceCredential credential)
        {
            // Here the credential is only stored, and no member of this stub reads it. The proxy
            // it replaces uses the credential to reach a NetSuite account, so here a missing or
            // wrong credential goes unnoticed.
            Credential = credential;
        }

        #region Records

        /// <summary>
        /// Gives a new record of the type with the properties NetSuite's record carries for this
        /// library: work orders, sales orders, manufacturing routings and items (types named *Item).
        /// </summary>
        public NsRecord CreateRecord(NsRecordType recordType)
        {
            return newRecord(new NsRecordRef(recordType));
        }

        /// <summary>
        /// Adds the record when it has no internal id (as "internalId" or in its reference), else
        /// updates the stored record with the properties that hold a value. Item lines without a
        /// line number get the next one.
        /// </summary>
        public NsRecordRef Save(NsRecord record)
        {
            lock (_sync)
            {
                var id = record.GetString("internalId") ?? record.RecordRef.InternalId;
                NsRecord stored;
                if (string.IsNullOrEmpty(id))
                {
                    id = (++_lastId).ToString();
                    var type = record.RecordRef.RecordType;
                    stored = newRecord(new NsRecordRef(type, id, type + id));
                    stored.SetString("internalId", id);
                }
                else if (!_records.TryGetValue(id, out stored))
                {
                    throw new InvalidOperationException($"{record.RecordRef.RecordType} {id} does not exist.");
                }

                foreach (var property in record.Properties.Values.Where(p => p != null && p.Value != null && !p.Name.AreEqual("internalId")))
                {
                    stored.Add(copy(property));
                }

                var lines = (stored.GetNsObject(Globals.ItemListProperty)?.GetNsObject(Globals.ItemProperty)?.Properties.Values ?? Enumerable.Empty<NsProperty>())
                    .Select(p => p.NsObjectValue).ToList();
                var lastLine = lines.Select(l => l.GetLong(Globals.LineProperty)).DefaultIfEmpty(0).Max();
                foreach (var line in lines.Where(l => l.GetLong(Globals.LineProperty) == 0))
                {
                    line.SetLong(Globals.LineProperty, ++lastLine);
                }

                _records[id] = stored;
                return (NsRecordRef)copy(stored.RecordRef);
            }
        }

        /// <summary>
        /// Gives a copy of the stored record, or null when there is none with that internal id.
        /// </summary>
        public NsRecord Load(NsBaseRef baseRef)
        {
            lock (_sync)
            {
                NsRecord stored;
                return _records.TryGetValue(baseRef.InternalId ?? string.Empty, out stored) ? copy(stored) : null;
            }
        }

        public void Delete(NsBaseRef record)
        {
            lock (_sync)
            {
                if (!_records.Remove(record.InternalId ?? string.Empty))
                {
                    throw new InvalidOperationException($"{record.RecordType} {record.InternalId} does not exist.");
                }
            }
        }

        /// <summary>
        /// Gives a copy of the item whose itemId matches without regard to case, or null.
        /// </summary>
        public NsRecord GetItem(string itemId)
        {
            lock (_sync)
            {
                var item = _records.Values.FirstOrDefault(r => r.GetString("itemId").AreEqual(itemId));
                return item != null ? copy(item) : null;
            }
        }

        /// <summary>
        /// Gives one row (ItemType, UnformattedInternalId, ItemId) per item with one of the
        /// external ids.
        /// </summary>
        public NsObject[] GetItemsByExternalId(IEnumerable<string> externalIds)
        {
            lock (_sync)
            {
                var ids = new HashSet<string>(externalIds);
                return _records.Values.Where(r => r.GetString("externalId") != null && ids.Contains(r.GetString("externalId")))
                    .Select(r =>
                    {
                        var row = new NsObject();
                        row.Add(new NsProperty(NsPropType.String, "ItemType", r.RecordRef.RecordType.ToString()));
                        row.Add(new NsProperty(NsPropType.String, "UnformattedInternalId", r.RecordRef.InternalId));
                        row.Add(new NsProperty(NsPropType.String, "ItemId", r.GetString("itemId")));
                        return row;
                    }).ToArray();
            }
        }

        /// <summary>
        /// Gives the ids of the work orders whose source transaction is the given record.
        /// </summary>
        public IEnumerable<string> GetLinkedTransactions(string internalId, string recordType)
        {
            lock (_sync)
            {
                return _records.Values.Where(r => r.RecordRef.RecordType == NsRecordType.workOrder && r.GetString(Globals.SourceTransactionIdProperty) == internalId)
                    .Select(r => r.RecordRef.InternalId).ToList();
            }
        }

        #endregion

        #region Lines

        /// <summary>
        /// Builds a sales line stamped with the configured line number, nested line number and
        /// record id columns.
        /// </summary>
        public NsProperty CreateLineItem(NsRecordType nsRecordType, NsRecordRef nsRecordRef, long expLineNumber,
            string expNestedLineNumber, string expRecordId, string propertyName)
        {
            var line = CreateLineItem(nsRecordType, nsRecordRef, 0, propertyName);
            var customFields = line.NsObjectValue.GetNsObject(Globals.CustomFieldList);
            customFields.Add(customColumn(Globals.CustColumnName_LineNumber, expLineNumber, NsPropType.Long));
            customFields.Add(customColumn(Globals.CustColumnName_NestedLineNumber, expNestedLineNumber, NsPropType.String));
            customFields.Add(customColumn(Globals.CustColumnName_RecordId, expRecordId, NsPropType.String));
            return line;
        }

        /// <summary>
        /// Builds a routing step for manufacturingRouting, else an item line (item, quantity,
        /// description, line and the work order link column). An unnamed line is named "[0]".
        /// </summary>
        public NsProperty CreateLineItem(NsRecordType nsRecordType, NsRecordRef nsRecordRef, double quantity, string line = null)
        {
            var lineObj = new NsObject();
            if (nsRecordType == NsRecordType.manufacturingRouting)
            {
                lineObj.Add(new NsProperty(NsPropType.String, "operationName"));
                lineObj.Add(new NsProperty(NsPropType.Long, "operationSequence"));
                lineObj.Add(new NsProperty(NsPropType.Double, "setupTime"));
                lineObj.Add(new NsProperty(NsPropType.Double, "runRate"));
                lineObj.Add(new NsProperty(NsPropType.NsRecordRef, "manufacturingWorkCenter"));
                lineObj.Add(new NsProperty(NsPropType.NsRecordRef, "manufacturingCostTemplate"));
            }
            else
            {
                var customFields = new NsObject();
                customFields.Add(new NsProperty(NsPropType.NsFieldRef, Globals.CustColumnName_WorkOrder));
                lineObj.Add(new NsProperty(NsPropType.NsRecordRef, Globals.ItemProperty, nsRecordRef));
                lineObj.Add(new NsProperty(NsPropType.Double, "quantity", quantity));
                lineObj.Add(new NsProperty(NsPropType.String, "description"));
                lineObj.Add(new NsProperty(NsPropType.Long, Globals.LineProperty));
                lineObj.Add(new NsProperty(NsPropType.NsObject, Globals.CustomFieldList, customFields));
            }

            return new NsProperty(NsPropType.NsObject, line ?? "[0]", lineObj);
        }

        private static NsProperty customColumn(string scriptId, object value, NsPropType propType)
        {
            return new NsProperty(NsPropType.NsFieldRef, scriptId, new NsFieldValueRef(null, scriptId, value?.GetType(), value, propType));
        }

        #endregion

        #region Routings

        public string GetRouteIdByItemInternalIdAndName(string itemInternalId, string name)
        {
            lock (_sync)
            {
                return _records.Values.Where(r => r.RecordRef.RecordType == NsRecordType.manufacturingRouting
                        && r.GetNsRecordRef(Globals.ItemProperty)?.InternalId == itemInternalId && r.GetString(Globals.NameProperty) == name)
                    .Select(r => r.RecordRef.InternalId).FirstOrDefault();
            }
        }

        public void ApplyManufacturingRoutingToWorkOrder(string workOrderId, string routeId)
        {
            lock (_sync)
            {
                NsRecord workOrder;
                if (!_records.TryGetValue(workOrderId ?? string.Empty, out workOrder) || !_records.ContainsKey(routeId))
                {
                    throw new InvalidOperationException($"Work order {workOrderId} or routing {routeId} does not exist.");
                }

                workOrder.SetNsRecordRef("manufacturingRouting", new NsRecordRef(NsRecordType.manufacturingRouting, routeId));
            }
        }

        #endregion

        #region Record shapes and copies

        private static NsRecord newRecord(NsRecordRef recordRef)
        {
            var record = new NsRecord(recordRef, null);
            switch (recordRef.RecordType)
            {
                case NsRecordType.workOrder:
                    addTransactionHeader(record);
                    record.Add(new NsProperty(NsPropType.NsRecordRef, "assemblyItem"));
                    record.Add(new NsProperty(NsPropType.String, "memo"));
                    record.Add(new NsProperty(NsPropType.Double, "quantity"));
                    record.Add(new NsProperty(NsPropType.String, Globals.SourceTransactionIdProperty));
                    record.Add(new NsProperty(NsPropType.Long, Globals.SourceTransactionLineProperty));
                    record.Add(new NsProperty(NsPropType.Boolean, Globals.SpecialOrderProperty));
                    record.Add(new NsProperty(NsPropType.NsRecordRef, "manufacturingRouting"));
                    record.Add(new NsProperty(NsPropType.NsObject, Globals.CustomFieldList, new NsObject()));
                    break;
                case NsRecordType.salesOrder:
                    addTransactionHeader(record);
                    break;
                case NsRecordType.manufacturingRouting:
                    var locations = new NsObject();
                    locations.Add(new NsProperty(NsPropType.NsRecordRef, "[0]", new NsRecordRef(NsRecordType.location)));
                    record.Add(new NsProperty(NsPropType.String, Globals.NameProperty));
                    record.Add(new NsProperty(NsPropType.String, "memo"));
                    record.Add(new NsProperty(NsPropType.NsRecordRef, Globals.ItemProperty));
                    record.Add(new NsProperty(NsPropType.NsObject, Globals.LocationListProperty, locations));
                    record.Add(new NsProperty(NsPropType.NsObject, Globals.RouteStepListProperty, list(Globals.RouteStepProperty)));
                    break;
                default:
                    if (!recordRef.RecordType.ToString().EndsWith("Item"))
                    {
                        throw new NotSupportedException("The NetSuite stand-in has no " + recordRef.RecordType + " records.");
                    }

                    foreach (var name in new[] { "internalId", "itemId", "externalId", "description", "salesDescription", "purchaseDescription" })
                    {
                        record.Add(new NsProperty(NsPropType.String, name));
                    }

                    record.Add(new NsProperty(NsPropType.NsObject, "memberList"));
                    record.Add(new NsProperty(NsPropType.NsObject, "pricingMatrix"));
                    record.Add(new NsProperty(NsPropType.NsObject, Globals.CustomFieldList, new NsObject()));
                    break;
            }

            return record;
        }

        private static void addTransactionHeader(NsRecord record)
        {
            record.Add(new NsProperty(NsPropType.NsRecordRef, Globals.EntityProperty));
            record.Add(new NsProperty(NsPropType.NsRecordRef, Globals.LocationProperty));
            record.Add(new NsProperty(NsPropType.NsObject, Globals.ItemListProperty, list(Globals.ItemProperty)));
        }

        private static NsObject list(string lineName)
        {
            var list = new NsObject();
            list.Add(new NsProperty(NsPropType.NsObject, lineName, new NsObject()));
            return list;
        }

        private static NsRecord copy(NsRecord record)
        {
            return copyProperties(record, new NsRecord(copy(record.RecordRef) as NsBaseRef, null));
        }

        private static T copyProperties<T>(NsObjectBase from, T to) where T : NsObjectBase
        {
            foreach (var property in from.Properties)
            {
                to.Properties.Add(property.Key, copy(property.Value));
            }

            return to;
        }

        private static NsProperty copy(NsProperty property)
        {
            return property != null ? new NsProperty(property.PropType, property.Name, copy(property.Value)) : null;
        }

        private static object copy(object value)
        {
            var nsObject = value as NsObject;
            if (nsObject != null)
            {
                return copyProperties(nsObject, new NsObject());
            }

            var recordRef = value as NsRecordRef;
            if (recordRef != null)
            {
                return new NsRecordRef(recordRef.RecordType, recordRef.InternalId, recordRef.ExternalId, recordRef.Name);
            }

            var listRef = value as NsListOrRecordRef;
            if (listRef != null)
            {
                return new NsListOrRecordRef(listRef.ValueId, listRef.Name, listRef.ExternalId, listRef.ScriptId, listRef.TypeId, listRef.RecordType.ToString());
            }

            var fieldListRef = value as NsFieldListRef;
            if (fieldListRef != null)
            {
                return new NsFieldListRef(fieldListRef.InternalId, fieldListRef.ScriptId, fieldListRef.List.Select(l => (NsListOrRecordRef)copy(l)).ToArray());
            }

            var fieldValueRef = value as NsFieldValueRef;
            if (fieldValueRef != null)
            {
                return new NsFieldValueRef(fieldValueRef.InternalId, fieldValueRef.ScriptId, fieldValueRef.ValueType, fieldValueRef.Value, fieldValueRef.PropType);
            }

            return value;
        }

        #endregion

        #region Not called by this library

        public int GetRenlerioUserCount() { throw notSupported(); }
        public IEnumerable<NsListOrRecordRef> GetListReferences() { throw notSupported(); }
        public NsList GetList(NsListOrRecordRef listRef) { throw notSupported(); }
        public string GetConfigInternalId(NsRecord record) { throw notSupported(); }
        public string GetConfig(NsRecordRef record) { throw notSupported(); }
        public string GetConfig(NsRecordRef record, out string configInternalId) { throw notSupported(); }
        public string SaveConfig(string configXml, string configInternalId, NsRecordRef parentRecordRef) { throw notSupported(); }
        public void UpdateConfigReference(NsRecord record, string configId) { throw notSupported(); }
        public void RemoveConfigReference(NsRecord record) { throw notSupported(); }
        public string GetCustomRecordTypeId(string recordTypeName) { throw notSupported(); }
        public NsObject[] GetItems() { throw notSupported(); }
        public NsObject[] GetItems(IEnumerable<NsSearchFilter> filters) { throw notSupported(); }
        public NsObject[] GetItemsPage(int pageSize, int pageIndex, ref string searchId) { throw notSupported(); }
        public NsObject[] GetItemsPage(int pageSize, int pageIndex, ref string searchId, IEnumerable<NsSearchFilter> filters) { throw notSupported(); }
        public NsObject[] GetItemsByItemId(IEnumerable<string> itemIds) { throw notSupported(); }
        public NsObject[] GetItemsByInternalId(IEnumerable<string> internalIds) { throw notSupported(); }
        public NsMetaDataRecord GetPropertyMetaData(NsRecordType nsRecordType) { throw notSupported(); }
        public IEnumerable<NsRoleRef> GetAvailableUserRoles() { throw notSupported(); }
        public void ValidateSso() { throw notSupported(); }
        public string GetNetSuiteUrl() { throw notSupported(); }
        public void ExecuteAction(Action action) { throw notSupported(); }
        public T ExecuteFunc<T>(Func<T> function) { throw notSupported(); }
        public void RefreshToken(NsServiceCredential credential) { throw notSupported(); }

        public void Dispose()
        {
        }

        private static NotSupportedException notSupported()
        {
            return new NotSupportedException("The NetSuite stand-in does not implement this member.");
        }

        #endregion
    }
}
