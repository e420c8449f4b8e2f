/*
 * Creates manufacturing routing records for work order entries that have routing steps, and stores
 * each resulting id in the entry's RouteId. An entry is skipped if it already has a RouteId, and
 * an existing routing found by item and route name is reused before a new one is built.
 */
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.NetSuite.Core.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Renlerio.NetSuite.Core
{
    public class RouteWorker
    {
        public static void CreateRoutes(INsServiceProxy client, IEnumerable<WorkOrderInfo> workOrderInfos, string locationId)
        {
            foreach (var woi in workOrderInfos.Where(woi => woi.RoutingSteps.Count > 0))
            {
                CreateRoutes(client, woi, locationId);
            }
        }

        public static void CreateRoutes(INsServiceProxy client, WorkOrderInfo workOrderInfo, string locationId)
        {
            // The early return on an existing RouteId means a second call does no lookup and no
            // save.
            if (!string.IsNullOrEmpty(workOrderInfo.RouteId) || workOrderInfo.RoutingSteps.Count <= 0)
            {
                return;
            }

            var shortItemRef = ItemCache.GetNsRecordRef(workOrderInfo.ItemId);
            var routeId = client.GetRouteIdByItemInternalIdAndName(shortItemRef.InternalId, workOrderInfo.RouteName);
            if (!string.IsNullOrEmpty(routeId))
            {
                workOrderInfo.RouteId = routeId;
                return;
            }

            var routeRec = client.CreateRecord(NsRecordType.manufacturingRouting);
            routeRec.SetString("name", workOrderInfo.RouteName);
            routeRec.SetString("memo", workOrderInfo.Description);
            routeRec.SetNsRecordRef("item", shortItemRef);
            // The work order's subsidiary property object is placed on the routing as is, and only
            // when the work order has that key.
            if (workOrderInfo.WorkOrder.Properties.ContainsKey("subsidiary"))
            {
                routeRec.Properties["subsidiary"] = workOrderInfo.WorkOrder.Properties["subsidiary"];
            }
            (routeRec.Properties["locationList"].Value as NsObject)[0].Value.SetPropertyValue("internalId", locationId);

            // Steps are added in list order under the keys [0], [1] and so on, the same positional
            // naming used for work order lines.
            var routingParent = (((NsObject)routeRec.Properties["routingStepList"].Value).Properties["manufacturingRoutingRoutingStep"].Value as NsObject);
            var index = 0;
            foreach (var rs in workOrderInfo.RoutingSteps)
            {
                var name = $"[{index}]";
                rs.RoutingStep.Name = name;
                routingParent.Add(rs.RoutingStep);
                index++;
            }

            var ids = client.Save(routeRec);
            // This id is what SetRouteOnWorkOrder later applies to the work order.
            workOrderInfo.RouteId = ids.InternalId;
        }
    }
}
