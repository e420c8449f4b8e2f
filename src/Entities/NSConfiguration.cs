/*
 * Turns one configuration line of a save, together with all of its nested lines, into a flat list
 * of sales-line descriptors and a list of work-order descriptors, and pairs each descriptor with a
 * matching line item already on the NetSuite record. The constructor reads the entity, location
 * and series from the record and the save context, then walks the config line tree depth first.
 * Each option gets a dotted nested line number and a SalesLineInfo. Options with an assembly also
 * get a WorkOrderInfo. When that work order's line already exists on the record, the work order is
 * linked to the record and to that line's number.
 */
namespace Renlerio.NetSuite.Core.Entities
{
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Common.Utility;
    using Config;
    using MPC.Common.Integration;
    using MPC.Common.Integration.NetSuite;
    using MPC.Common.Integration.NetSuite.Configuration;

    public class NSConfiguration
    {
        #region Member Variables

        private readonly NsRecord _record;
        private readonly INsServiceProxy _client;
        private readonly string _nestedLineNumber;

        private readonly List<SalesLineInfo> _salesLineInfos = new List<SalesLineInfo>();
        private readonly List<WorkOrderInfo> _workOrderInfos = new List<WorkOrderInfo>();

        public List<SalesLineInfo> SalesLineInfos { get { return _salesLineInfos; } }

        public List<WorkOrderInfo> WorkOrderInfos { get { return _workOrderInfos; } }

        #endregion

        #region Properties

        /// <summary>
        /// Return the ConfigLine for the current item being saved
        /// </summary>
        public ConfigLine SourceConfigLine { get; private set; }

        /// <summary>
        /// Return the EntityInternalID value
        /// </summary>
        public string EntityInternalId { get; private set; }

        /// <summary>
        /// Return the LocationId value
        /// </summary>
        public string LocationId { get; private set; }

        /// <summary>
        /// Return the SeriesIdentifier
        /// </summary>
        public SeriesIdentifier SeriesId { get; private set; }

        #endregion

        #region Constructor

        public NSConfiguration(NsRecord record, ConfigEntity configEntity, SaveContext saveContext, INsServiceProxy client)
        {
            _record = record;
            _client = client;

            // The config entity is indexed by the line item id of the save, which picks the single
            // root line that this instance expands.
            SourceConfigLine = configEntity[saveContext.LineItemId];

            // The record must carry an entity reference. The location is optional and becomes an
            // empty string when absent.
            EntityInternalId = _record.GetNsRecordRef("entity").InternalId;
            LocationId = _record.GetNsRecordRef("location")?.InternalId ?? string.Empty;

            SeriesId = new SeriesIdentifier(saveContext.SeriesId);

            // An empty parent number marks the root, so its number gets no prefix.
            addSalesLineInfosFromConfigLine(SourceConfigLine, string.Empty);
        }

        #endregion

        #region Private Methods

        private void addSalesLineInfosFromConfigLine(ConfigLine line, string parentNestedLineNumber)
        {
            var nestedLineNumber = line.ConfigLineNo.ToString("000");
            if (!string.IsNullOrEmpty(parentNestedLineNumber))
            {
                nestedLineNumber = parentNestedLineNumber + "." + nestedLineNumber;
            }

            foreach (ConfigOption option in line.LineOptions)
            {
                WorkOrderInfo workOrderInfo = null;
                if (option.Assembly != null)
                {
                    workOrderInfo = new WorkOrderInfo(_client, null, option.Assembly, 0, null, null, nestedLineNumber);
                    WorkOrderInfos.Add(workOrderInfo);
                }

                var salesLineInfo = new SalesLineInfo(option, nestedLineNumber, workOrderInfo);

                NsProperty itemListProp;
                // FlatProperties rebuilds the flattened dictionary on every access. The
                // "itemList/item" key is the item collection inside itemList, whose property
                // values are the record's existing lines.
                if (_record.FlatProperties.TryGetValue("itemList/item", out itemListProp))
                {
                    var lineItems = (itemListProp.Value as NsObject).Properties.Values.ToList();
                    salesLineInfo.ExistingLine = getLineItem(lineItems, nestedLineNumber, line.ConfigLineNo, salesLineInfo.SourceConfigOption.Rid);
                }

                _salesLineInfos.Add(salesLineInfo);
                
                // The link to the existing record line is only made when the option has an
                // assembly and a matching line was found.
                if (workOrderInfo != null && salesLineInfo.ExistingLine != null)
                {
                    var customFieldListProp = salesLineInfo.ExistingLine.Value as NsObject;
                    var customFieldList = (customFieldListProp.Properties["customFieldList"]).Value as NsObject;
                    
                    // An existing work order id is carried over only when the setting is on and
                    // the line has the custom field; only the first list entry is used.
                    if (NetSuiteSettings.DeleteExistingWorkorders && customFieldList.Properties.ContainsKey("custcolexp_workorder"))
                    {
                        var existingWorkOrderRecordProperty = customFieldList.GetNsFieldListRef("custcolexp_workorder");

                        if (existingWorkOrderRecordProperty != null && existingWorkOrderRecordProperty.List.Any())
                        {
                            salesLineInfo.WorkOrderInfo.ExistingWorkOrderId = existingWorkOrderRecordProperty.List[0].ValueId;
                        }
                    }

                    salesLineInfo.WorkOrderInfo.ParentRecordRef = _record.RecordRef;
                    // GetLong returns 0 when the line has no "line" value or it cannot be
                    // converted.
                    salesLineInfo.WorkOrderInfo.ParentLineNum = salesLineInfo.ExistingLine.NsObjectValue.GetLong("line");
                }
            }

            // Nested lines are handled after all of this line's options, so the lists end up in
            // depth-first order.
            foreach (var nestedLine in line.NestedConfigLines)
            {
                addSalesLineInfosFromConfigLine(nestedLine, nestedLineNumber);
            }
        }

        /// <summary>
        /// Returns the first line item whose record id equals rid and whose nested number matches.
        /// As a second chance, an item also matches when its plain line number equals lineNumber
        /// with the same record id. An item without a nested number is compared as its line number
        /// padded to three digits, for example 3 becomes "003".
        /// </summary>
        private NsProperty getLineItem(List<NsProperty> lineItems, string nestedLineNumber, long lineNumber, string rid)
        {
            if (lineItems != null)
            {
                foreach (var item in lineItems)
                {
                    NsObject obj = item.Value as NsObject;
                    string nestLineNo = obj.getNestedLineNumber();
                    if (string.IsNullOrEmpty(nestLineNo))
                        nestLineNo = obj.getLineNumber().ToString("000");
                    string lineRID = obj.getRecordId();

                    if (StringExt.AreEqual(nestLineNo, nestedLineNumber) && StringExt.AreEqual(rid, lineRID))
                        return item;
                    else if (obj.getLineNumber() == lineNumber && StringExt.AreEqual(rid, lineRID))
                        return item;
                }
            }
            // Also reached when lineItems is null.
            return null;
        }
        #endregion
    }
}
