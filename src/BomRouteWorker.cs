/*
 * Creates work orders on the server for WorkOrderInfo entries, whose component lines may carry
 * child entries of their own, and deletes existing orders together with their children.
 * CreateWorkOrders fills missing header fields, then picks a path by the credential's version:
 * four listed versions link orders through custom fields, and the rest create routings, save in
 * clear or append mode, then apply routings. Each create path saves every header and stores any
 * returned ids on its entry. VerifyDefaultAssembly checks the same entries, in parallel when more
 * than one connection per session is allowed.
 */
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.MPC.Common.Integration.NetSuite.Configuration;
using Renlerio.NetSuite.Core.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Renlerio.NetSuite.Core
{
    public class BomRouteWorker
    {
        private readonly NSConfiguration _configuration;
        /// <summary>
        /// This is the worker's own copy of the configuration's entries, filled in the constructor.
        /// Creation and removal work on this list, while CleanupExistingAndChildren searches the
        /// configuration's list.
        /// </summary>
        private readonly List<WorkOrderInfo> _workOrderInfos = new List<WorkOrderInfo>();
        private INsServiceProxy _client;
        private string _customerId;
        private string _locationId;

        public BomRouteWorker(INsServiceProxy client, NSConfiguration configuration)
        {
            _client = client;
            _configuration = configuration;
            _workOrderInfos.AddRange(_configuration.WorkOrderInfos);
            _customerId = configuration.EntityInternalId;
            _locationId = configuration.LocationId;
        }

        public List<WorkOrderInfo> WorkOrderInfos
        {
            get { return _workOrderInfos; }
        }

        public string LocationId
        {
            get { return _locationId; }
        }

        public void CreateWorkOrders()
        {
            // An empty list makes the call a no-op: nothing is flattened, saved or routed.
            if (_workOrderInfos.Any())
            {
                // Every later step, route creation included, works on the sequence returned here
                // rather than on the top-level list.
                var flattenedWorkorders = ItemCache.getFlattenedWorkOrders(_workOrderInfos);
                // Header defaults must be in place before either save path runs, since both paths
                // save woi.WorkOrder as it stands.
                applyParentHeaderProperties(flattenedWorkorders);
                // These four versions take the legacy path, which links parent and child orders
                // through custom fields and creates no routings. Any other version goes through
                // routing creation first.
                switch (_client.Credential.Identifier.Version)
                {
                    case NsVersion.v2019_2:
                    case NsVersion.v2019_1:
                    case NsVersion.v2016_2:
                    case NsVersion.v2014_2:
                        createWorkOrdersLegacy(flattenedWorkorders);
                        break;
                    default:
                        // Routings are created before the work orders so that RouteId is set by
                        // the time SetRouteOnWorkOrder reads it. With UseBillOfMaterialList no
                        // routing is created here, so only entries that already carry a RouteId
                        // get one applied.
                        if (NetSuiteSettings.RouteCreateBehavior != RouteCreateBehavior.UseBillOfMaterialList)
                        {
                            RouteWorker.CreateRoutes(_client, flattenedWorkorders, _locationId);
                        }

                        createWorkOrders(flattenedWorkorders);
                        break;
                }
            }
        }

        private void createWorkOrders(IEnumerable<WorkOrderInfo> workOrderInfos)
        {
            // ClearAll writes every line in a single save. Append and any unlisted value fall
            // through to the append path, which keeps the lines found on the saved record.
            switch (NetSuiteSettings.WorkorderBehavior)
            {
                case WorkorderBehavior.ClearAll:
                    createWorkOrdersClear(workOrderInfos);
                    break;
                case WorkorderBehavior.Append:
                default:
                    createWorkOrdersAppend(workOrderInfos);
                    break;
            }
        }

        /// <summary>
        /// Saves each header without lines and reloads it. It then rebuilds the line list as the
        /// kept existing lines followed by the component lines and saves again. A second reload
        /// supplies the line numbers given to lines that have a child order, and those numbers go
        /// into each child's ParentLineNum.
        /// </summary>
        private void createWorkOrdersAppend(IEnumerable<WorkOrderInfo> workOrderInfos)
        {
            foreach (var woi in workOrderInfos)
            {
                // This entry's ParentRecordRef and ParentLineNum are written while its parent is
                // processed, so they are in place before this call only when the parent comes
                // earlier in the sequence.
                woi.SetParentTransactionProperties();
                // The header is saved with no lines; component lines are added to the reloaded
                // record below.
                woi.WorkOrder.Properties["itemList"].Value = null;
                var recordRef = _client.Save(woi.WorkOrder);
                // A null result leaves WorkOrderId and WorkOrderName unchanged. If the id is still
                // empty, the block below skips this entry entirely.
                if (recordRef != null)
                {
                    woi.WorkOrderId = recordRef.InternalId;
                    woi.WorkOrderName = recordRef.ExternalId;
                }

                if (!string.IsNullOrEmpty(woi.WorkOrderId))
                {
                    var workOrderRec1 = _client.Load(new NsRecordRef(NsRecordType.workOrder, woi.WorkOrderId, woi.WorkOrderName));

                    // This drills into itemList.item, whose properties are the line entries keyed
                    // by position.
                    var item1 = (((NsObject)workOrderRec1.Properties["itemList"].Value).Properties["item"].Value as NsObject);
                    var parentWorkorderComponents1 = item1.Properties.Values.ToList();
                    var parentWorkorderComponentsCount1 = parentWorkorderComponents1.Count;
                    // Clearing and re-adding renumbers the kept lines' keys from [0] with no gaps.
                    item1.Properties.Clear();
                    foreach (var existingComponentLine in parentWorkorderComponents1)
                    {
                        // Lines for the required item are dropped and the existing-line count is
                        // lowered to match, so parentWorkorderComponentsCount1 ends as the number
                        // of kept lines.
                        if (existingComponentLine.NsObjectValue.GetItemId().AreEqual(ItemCache.GetWorkorderRequiredItemInternalId(_client)))
                        {
                            parentWorkorderComponentsCount1--;
                            continue;
                        }

                        existingComponentLine.NsObjectValue.SetLong("line", existingComponentLine.NsObjectValue.GetLong("line"));
                        // The key is the position the line takes in the rebuilt list: with two
                        // lines already added, this one becomes [2].
                        existingComponentLine.Name = $"[{item1.Properties.Count}]";
                        item1.Add(existingComponentLine);
                    }



                    foreach (var wc in woi.Components)
                    {
                        if (wc.WorkOrderInfo != null)
                        {
                            wc.WorkOrderInfo.ParentRecordRef = recordRef;
                        }
                        // New component lines go after the kept lines: with 3 kept lines, the
                        // first component is keyed [3].
                        wc.WorkOrderLine.Name = $"[{item1.Properties.Count}]";
                        item1.Add(wc.WorkOrderLine);
                    }

                    // This is the number of lines sent in this save, used below to spot lines
                    // missing after the reload.
                    var countOfChildren = item1.Properties.Count;
                    _client.Save(workOrderRec1);

                    // Line numbers are read from this reload rather than from the lines that were
                    // sent.
                    var workOrderRec2 = _client.Load(new NsRecordRef(NsRecordType.workOrder, woi.WorkOrderId, woi.WorkOrderName));

                    var item2 = (((NsObject)workOrderRec2.Properties["itemList"].Value).Properties["item"].Value as NsObject);
                    var parentWorkorderComponents2 = item2.Properties.Values.ToList();
                    // When the reload has fewer lines than were sent, the start index is pulled
                    // back by the shortfall. For example, 3 kept plus 2 new lines gives 5 sent; if
                    // 4 come back, the scan below starts at index 2 instead of 3.
                    if (countOfChildren > parentWorkorderComponents2.Count)
                    {
                        //netsuite is not quite creating the lines at that point so we wipe out the new lines ens suite missed that way it is just in the append lines
                        var snag = countOfChildren - parentWorkorderComponents2.Count;
                        parentWorkorderComponentsCount1 = parentWorkorderComponentsCount1 - snag;
                    }

                    // For each component with a child entry, the scan looks from the current start
                    // index for the first reloaded line with the same item and takes its line
                    // number. After a match the start index moves forward by one; components
                    // without a child entry leave it unchanged.
                    foreach (var wc in woi.Components)
                    {
                        if (wc.WorkOrderInfo != null)
                        {
                            for (var i = parentWorkorderComponentsCount1; i < parentWorkorderComponents2.Count; i++)
                            {
                                var p = parentWorkorderComponents2[i];
                                if (p.NsObjectValue.GetNsRecordRef("item").InternalId.AreEqual(wc.WorkOrderLine.NsObjectValue.GetNsRecordRef("item").InternalId))
                                {
                                    wc.WorkOrderInfo.ParentLineNum = p.NsObjectValue.GetLong("line");
                                    // A line number of 0 raises an ArgumentException, which ends
                                    // the call and leaves the remaining entries unprocessed.
                                    if (wc.WorkOrderInfo.ParentLineNum == 0)
                                    {
                                        throw new ArgumentException("Cannot create workorders for a source line index of 0, please try again. If the problem persists please contact Renlerio Support.");
                                    }
                                    parentWorkorderComponentsCount1++;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Routings are applied in a separate pass after every order has been saved, using the
            // WorkOrderId recorded above; entries with no RouteId are skipped.
            foreach (var woi in workOrderInfos)
            {
                SetRouteOnWorkOrder(woi);
            }
        }

        /// <summary>
        /// Fills in a missing entity and location from the configuration, and a missing assembly
        /// item and component items from the item cache. Location is set only when a LocationId is
        /// configured.
        /// </summary>
        private void applyParentHeaderProperties(IEnumerable<WorkOrderInfo> workOrderInfos)
        {
            foreach (var woi in workOrderInfos)
            {
                if (woi.WorkOrder.Properties["entity"].Value == null)
                {
                    woi.WorkOrder.Properties["entity"].Value =
                        new NsRecordRef(NsRecordType.account, _customerId);
                }
                if (woi.WorkOrder.Properties["location"].Value == null && !string.IsNullOrEmpty(_locationId))
                {
                    woi.WorkOrder.Properties["location"].Value =
                        new NsRecordRef(NsRecordType.location, _locationId);
                }
                if (woi.WorkOrder.Properties["assemblyItem"].Value == null)
                {
                    woi.WorkOrder.Properties["assemblyItem"].Value = ItemCache.GetNsRecordRef(woi.ItemId);
                }
                foreach (var wc in woi.Components.Where(c => c.WorkOrderLine.NsObjectValue.Properties["item"].Value == null))
                {
                    wc.WorkOrderLine.NsObjectValue.Properties["item"].Value = ItemCache.GetNsRecordRef(wc.UsedItemId);
                }
            }
        }

        /// <summary>
        /// Replaces all lines with the component lines in memory and saves each order once, so
        /// child line numbers are computed here rather than read back.
        /// </summary>
        private void createWorkOrdersClear(IEnumerable<WorkOrderInfo> workOrderInfos)
        {
            foreach (var woi in workOrderInfos)
            {
                woi.SetParentTransactionProperties();
                var item = (((NsObject)woi.WorkOrder.Properties["itemList"].Value).Properties["item"].Value as NsObject);
                var noLines = 1;
                // This drops any lines already on the in-memory record, leaving only the
                // components.
                item.Properties.Clear();
                foreach (var wc in woi.Components)
                {
                    if (wc.WorkOrderInfo != null)
                    {
                        // The line number is 1 plus the component's index in Components: the third
                        // component (index 2) gets ParentLineNum 3. The index counts every
                        // component, including those with no child entry.
                        wc.WorkOrderInfo.ParentLineNum = noLines + woi.Components.IndexOf(wc);
                    }
                    wc.WorkOrderLine.Name = $"[{item.Properties.Count}]";
                    item.Add(wc.WorkOrderLine);
                }

                var recordRef = _client.Save(woi.WorkOrder);
                if (recordRef != null)
                {
                    woi.WorkOrderId = recordRef.InternalId;
                    woi.WorkOrderName = recordRef.ExternalId;
                }
                // Children receive the reference returned by the save, which is null for them if
                // the save returned null.
                foreach (var wc in woi.Components)
                {
                    if (wc.WorkOrderInfo != null)
                    {
                        wc.WorkOrderInfo.ParentRecordRef = recordRef;
                    }
                }
            }
            
            // As in append mode, routings are applied only after every order in the sequence has
            // been saved.
            foreach (var woi in workOrderInfos)
            {
                SetRouteOnWorkOrder(woi);
            }
        }

        /// <summary>
        /// Applies the routing only when RouteId is non-empty, and relies on WorkOrderId having
        /// been set by an earlier save.
        /// </summary>
        private void SetRouteOnWorkOrder(WorkOrderInfo workOrderInfo)
        {
            if (!string.IsNullOrEmpty(workOrderInfo.RouteId))
            {
                _client.ApplyManufacturingRoutingToWorkOrder(workOrderInfo.WorkOrderId, workOrderInfo.RouteId);
            }
        }

        /// <summary>
        /// Runs in two passes. The first saves every header without lines and records the ids, so
        /// by the second pass every child's WorkOrderId is known whatever the order of the
        /// sequence. The second pass reloads each order, links it to its parent through a header
        /// custom field, rebuilds the lines, links each child-bearing line to its child order and
        /// saves again. No routings are created or applied here.
        /// </summary>
        private void createWorkOrdersLegacy(IEnumerable<WorkOrderInfo> workOrderInfos)
        {
            // legacy create
            foreach (var woi in workOrderInfos)
            {
                woi.WorkOrder.Properties["itemList"].Value = null;
                var recordRef = _client.Save(woi.WorkOrder);
                if (recordRef != null)
                {
                    woi.WorkOrderId = recordRef.InternalId;
                    woi.WorkOrderName = recordRef.ExternalId;
                }
                foreach (var wc in woi.Components)
                {
                    if (wc.WorkOrderInfo != null)
                    {
                        wc.WorkOrderInfo.ParentRecordRef = recordRef;
                    }
                }
            }
            // update records with new parent 
            string customFieldForCreatedFromListScriptId = null;
            string customFieldForCreatedFromListInternalId = null;
            string customFieldForCreatedFromScriptId = null;
            string customFieldForCreatedFromInternalId = null;
            // The field names are the same for every version. Versions 2019.1 and 2019.2 pass them
            // as the script-id arguments of NsFieldListRef, and other versions pass them as the
            // internal-id arguments, leaving the other pair null.
            switch (_client.Credential.Identifier.Version)
            {
                case NsVersion.v2019_2:
                case NsVersion.v2019_1:
                    customFieldForCreatedFromListScriptId = "custbodyexp_createdfrom";
                    customFieldForCreatedFromScriptId = "custcolexp_workorder";
                    break;
                default:
                    customFieldForCreatedFromListInternalId = "custbodyexp_createdfrom";
                    customFieldForCreatedFromInternalId = "custcolexp_workorder";
                    break;
            }

            foreach (var woi in workOrderInfos)
            {
                if (!string.IsNullOrEmpty(woi.WorkOrderId))
                {
                    var workOrderRec = _client.Load(new NsRecordRef(NsRecordType.workOrder, woi.WorkOrderId, woi.WorkOrderName));

                    var customFieldsList = workOrderRec.Properties["customFieldList"].Value as NsObject;
                    if (woi.ParentRecordRef != null)
                    {
                        NsProperty link = null;
                        // A record without a custom field list gets an empty case-insensitive one
                        // before the created-from field is added.
                        if (customFieldsList == null)
                        {
                            customFieldsList = new NsObject(new CaseInsensitiveDictionary<NsProperty>());
                            workOrderRec.Properties["customFieldList"].Value = customFieldsList;
                        }
                        // An existing created-from field is reused, so its value is overwritten
                        // rather than duplicated.
                        if (!customFieldsList.Properties.ContainsKey("custbodyexp_createdfrom"))
                        {
                            link = new NsProperty(NsPropType.NsFieldRef, "custbodyexp_createdfrom");
                            customFieldsList.Add(link);
                        }
                        else
                        {
                            link = customFieldsList.Properties["custbodyexp_createdfrom"];
                        }
                        // The header link points at the parent's internal and external ids; the
                        // remaining reference fields are empty strings.
                        link.Value = new NsFieldListRef(customFieldForCreatedFromListInternalId, customFieldForCreatedFromListScriptId,
                            new[] { new NsListOrRecordRef(woi.ParentRecordRef.InternalId, woi.ParentRecordRef.ExternalId, string.Empty, string.Empty, string.Empty, string.Empty) });
                    }
                    var item = (((NsObject)workOrderRec.Properties["itemList"].Value).Properties["item"].Value as NsObject);

                    var itemId = string.Empty;
                    // ClearAll empties the reloaded lines. Append and any other value keep them,
                    // except lines for the required item, and re-key them from [0].
                    switch (NetSuiteSettings.WorkorderBehavior)
                    {
                        case WorkorderBehavior.ClearAll:
                            item.Properties.Clear();
                            break;
                        case WorkorderBehavior.Append:
                        default:
                            itemId = ItemCache.GetWorkorderRequiredItemInternalId(_client);
                            var parentWorkorderComponents = item.Properties.Values.ToList();
                            item.Properties.Clear();
                            foreach (var existingComponentLine in parentWorkorderComponents)
                            {
                                if (!existingComponentLine.NsObjectValue.GetItemId().AreEqual(itemId))
                                {
                                    existingComponentLine.NsObjectValue.SetLong("line", existingComponentLine.NsObjectValue.GetLong("line"));
                                    existingComponentLine.Name = $"[{item.Properties.Count}]";
                                    item.Add(existingComponentLine);
                                }
                            }
                            break;
                    }

                    // The delegate returns null when there are no components and a count message
                    // otherwise.
                    Log.WriteDiagIf(1, () =>
                    {
                        if (woi.Components.Count < 1)
                        {
                            return null;
                        }
                        return $"Workorder for {woi.ItemId} has {woi.Components.Count} components";
                    });
                    foreach (var wc in woi.Components)
                    {
                        // Only components whose child order has an id get the line link. The line
                        // must already hold a customFieldList with a custcolexp_workorder entry,
                        // whose value is replaced.
                        if (wc.WorkOrderInfo != null && wc.WorkOrderInfo.WorkOrderId != null)
                        {
                            var line = (wc.WorkOrderLine.Value as NsObject);
                            var link = (((NsObject)line.Properties["customFieldList"].Value as NsObject).Properties["custcolexp_workorder"]);
                            link.Value = new NsFieldListRef(customFieldForCreatedFromInternalId, customFieldForCreatedFromScriptId,
                                new[] { new NsListOrRecordRef(wc.WorkOrderInfo.WorkOrderId, wc.WorkOrderInfo.WorkOrderName, string.Empty, string.Empty, string.Empty, string.Empty) });
                        }

                        // Component lines are appended after whatever lines the behavior above
                        // kept.
                        wc.WorkOrderLine.Name = $"[{item.Properties.Count}]";
                        item.Add(wc.WorkOrderLine);
                    }

                    _client.Save(workOrderRec);
                }
            }
        }

        /// <summary>
        /// Looks up the entry by Rid in the configuration's list, not the worker's copy, so entries
        /// dropped with RemoveWorkOrderAndChildren can still be cleaned up. If the entry names an
        /// existing order that loads, it is deleted with its children: through custom-field links
        /// on the legacy versions and through linked transactions on the others.
        /// </summary>
        public void CleanupExistingAndChildren(string key)
        {
            var bomNode = _configuration.WorkOrderInfos.FirstOrDefault(woi => woi.Rid.AreEqual(key));
            if (!string.IsNullOrEmpty(bomNode.ExistingWorkOrderId))
            {
                var workOrderRec = _client.Load(new NsRecordRef(NsRecordType.workOrder, bomNode.ExistingWorkOrderId));
                if (workOrderRec != null)
                {
                    switch (_client.Credential.Identifier.Version)
                    {
                        case NsVersion.v2019_2:
                        case NsVersion.v2019_1:
                        case NsVersion.v2016_2:
                        case NsVersion.v2014_2:
                            DeleteWorkOrderLegacy(workOrderRec, deleteChildren: true);
                            break;
                        default:
                            DeleteWorkOrder(workOrderRec, deleteChildren: true);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes depth first: with deleteChildren set, each linked work order is loaded and
        /// deleted with its own children before this order is deleted. Empty ids and ids that fail
        /// to load are skipped.
        /// </summary>
        public void DeleteWorkOrder(NsRecord workOrder, bool deleteChildren = false)
        {
            if (deleteChildren)
            {
                var childWorkorders = _client.GetLinkedTransactions(workOrder.RecordRef.InternalId, "workOrder");
                foreach (var workOrderId in childWorkorders)
                {
                    if (!string.IsNullOrEmpty(workOrderId))
                    {
                        var workOrderRef = _client.Load(new NsRecordRef(NsRecordType.workOrder, workOrderId));

                        if (workOrderRef != null)
                        {
                            DeleteWorkOrder(workOrderRef, true);
                        }
                    }
                }
            }
            _client.Delete(workOrder.RecordRef);
        }

        /// <summary>
        /// Finds children through each line's custcolexp_workorder field, taking the first value in
        /// its list; lines without the field or with an empty list are skipped. Children are
        /// deleted recursively before this order.
        /// </summary>
        public void DeleteWorkOrderLegacy(NsRecord workOrder, bool deleteChildren = false)
        {
            if (deleteChildren)
            {
                var customFieldForCreatedFromListScriptId = "custcolexp_workorder";

                var itemList = workOrder.Properties["itemList"].Value as NsObject;
                foreach (var itemListLine in (itemList.Properties["item"].Value as NsObject).Properties)
                {
                    var customFieldsList = (itemListLine.Value.Value as NsObject).Properties["customFieldList"].Value as NsObject;
                    if (customFieldsList != null)
                    {
                        if (customFieldsList.Properties.ContainsKey(customFieldForCreatedFromListScriptId))
                        {
                            var link = customFieldsList.Properties[customFieldForCreatedFromListScriptId].Value as NsFieldListRef;
                            if (link != null && link.List.Count() > 0)
                            {
                                var workOrderId = link.List[0].ValueId;
                                if (!string.IsNullOrEmpty(workOrderId))
                                {
                                    var workOrderRef = _client.Load(new NsRecordRef(NsRecordType.workOrder, workOrderId));

                                    if (workOrderRef != null)
                                    {
                                        DeleteWorkOrderLegacy(workOrderRef, true);
                                    }

                                }
                            }
                        }
                    }
                }

            }
            _client.Delete(workOrder.RecordRef);
        }

        /// <summary>
        /// Removes only the matching entry from the worker's list; the configuration's list keeps
        /// it.
        /// </summary>
        public void RemoveWorkOrderAndChildren(string key)
        {
            var workOrderInfo = _configuration.WorkOrderInfos.FirstOrDefault(woi => woi.Rid.AreEqual(key));
            _workOrderInfos.Remove(workOrderInfo);
        }

        /// <summary>
        /// Runs over the flattened entries in reverse order: one at a time when at most one
        /// connection per session is allowed, and in parallel otherwise.
        /// </summary>
        public void VerifyDefaultAssembly()
        {
            if (NetSuiteSettings.MaxConcurrentConnectionsPerSession <= 1)
            {
                foreach (var woi in ItemCache.getFlattenedWorkOrders(_workOrderInfos).Reverse())
                {
                    ItemCache.VerifyDefaultAssembly(_client, woi, _locationId);
                }
            }
            else
            {
                VerifyDefaultAssemblyConcurrently();
            }
        }

        private void VerifyDefaultAssemblyConcurrently()
        {
            var workorders = ItemCache.getFlattenedWorkOrders(_workOrderInfos).Reverse().ToList();
            var tasks = new Task[workorders.Count];
            var taskFactory = new TaskFactory();
            // HttpContext.Current is read here on the calling request thread, because it is not
            // available on the pool threads the tasks run on.
            var sessionState = HttpContext.Current.Session;
            var i = 0;
            foreach (var workorder in workorders)
            {
                // Each task runs its check through SessionLimitedAccessManager.ExecuteAction with
                // the captured session. The foreach variable is captured per iteration, so every
                // task gets its own entry.
                tasks[i] = taskFactory.StartNew(() =>
                {
                    SessionLimitedAccessManager.ExecuteAction(() =>
                    {
                        ItemCache.VerifyDefaultAssembly(_client, workorder, _locationId);
                    },
                    sessionState);
                });
                ++i;
            }
            // This blocks until every task finishes; failures surface from Task.WaitAll as an
            // AggregateException.
            Task.WaitAll(tasks);
        }
    }
}
