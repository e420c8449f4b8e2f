/*
 * Turns a tree of configured assemblies into NetSuite work order records. The WorkOrderInfo
 * constructor creates a work order for one assembly and fills its header from attributes and
 * mapped properties. It then adds a component line per rid-less sub-assembly, recursing to build a
 * child work order for each, plus one line per material, and one routing step per operation.
 * WorkOrderLineInfo fills a single component line from a material or an assembly. Linking to the
 * source transaction is a separate step that needs ParentLineNum and ParentRecordRef set first.
 */
using System;
using System.Collections.Generic;

using Renlerio.Common;
using Renlerio.NetSuite.Core.Config;
using Renlerio.MPC.Common.Integration.NetSuite.Configuration;

using NSEntities = Renlerio.NetSuite.Core;

namespace Renlerio.NetSuite.Core.Entities
{
    public class WorkOrderInfo
    {
        public string Rid { get; set; }
        public string Description { get; set; }
        public string ItemId { get; set; }
        public string ExternalId { get; set; }
        public string InternalId { get; set; }
        public string WorkOrderId { get; set; }
        public string WorkOrderName { get; set; }
        public string ExistingWorkOrderId { get; set; }
        public NsRecord WorkOrder { get; set; }
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        public NsRecordType ProductType { get; set; }
        public NsBaseRef ParentRecordRef { get; set; }

        /// <summary>
        /// Line on the parent transaction this work order is tied to; it must be non-zero before
        /// SetParentTransactionProperties is called.
        /// </summary>
        public long ParentLineNum { get; set; }

        public ConfigAssembly SourceConfigAssembly { get; set; }
        public SeriesIdentifier SeriesIdentifier { get; set; }
        public WorkOrderInfo ParentWorkOrderInfo { get; private set; }

        public List<WorkOrderLineInfo> Components
        {
            get { return _components; }
        }

        public List<RoutingStepInfo> RoutingSteps
        {
            get { return _routeSteps;  }
        }

        private List<WorkOrderLineInfo> _components = new List<WorkOrderLineInfo>();
        private List<RoutingStepInfo> _routeSteps = new List<RoutingStepInfo>();

        public WorkOrderInfo() { }

        /// <summary>
        /// Each call asks the client for a new workOrder record, so one record is created per
        /// assembly visited, and depth grows by one per nesting level.
        /// </summary>
        public WorkOrderInfo(INsServiceProxy client, WorkOrderInfo parentWorkOrderInfo, ConfigAssembly configAssembly, int depth, string itemIdOverride = null, string configIdOverride = null, string nestedLineNumber = null)
        {
            SourceConfigAssembly = configAssembly;

            WorkOrder = client.CreateRecord(NsRecordType.workOrder);

            ItemId = configAssembly.AssemblyId;
            ParentWorkOrderInfo = parentWorkOrderInfo;
            // Without an assembly id, the item, memo, quantity, Rid, Description and RouteName
            // stay unset, but product type, ids and mapped properties are still applied.
            if (!String.IsNullOrEmpty(ItemId))
            {
                WorkOrder.Properties["assemblyItem"].Value = NSEntities.ItemCache.GetNsRecordRef(ItemId);
                Rid = configAssembly.Rid;
                // CRM_ProductDesc wins over the assembly name, and the routing name falls back to
                // this description.
                Description = configAssembly["CRM_ProductDesc"] ?? configAssembly.AssemblyName;
                WorkOrder.Properties["memo"].Value = Description;
                WorkOrder.Properties["quantity"].Value = Convert.ToDouble(configAssembly.Quantity);
                RouteName = configAssembly["ERP_RoutingName"] ?? Description;
            }

            // When ERP_ProductType is absent, GetNsRecordType is given assemblyItem as the
            // default.
            ProductType = configAssembly["ERP_ProductType"].GetNsRecordType(NsRecordType.assemblyItem);
            ExternalId = configAssembly["ERP_ExternalId"];
            InternalId = configAssembly["ERP_InternalId"];
            SeriesIdentifier = new SeriesIdentifier(configAssembly.SeriesId);

            // Mappings are looked up by series and by the workOrder record type, so the header's
            // mappings differ from the workOrderItem mappings used for lines.
            var mappedProperties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(SeriesIdentifier, configAssembly,
                NsRecordType.workOrder);

            MappedPropertyHelper.SetMappedProperties(WorkOrder, mappedProperties, NetSuiteSettings.Version);

            foreach (var subAssy in configAssembly.SubAssemblies)
            {
                // Sub-assemblies carrying a rid get neither a line nor a child work order; only
                // rid-less ones become components.
                if (!String.IsNullOrEmpty(subAssy.Rid))
                    continue;

                // Labels count all components so far, with assemblies first: two sub-assemblies
                // then one material give [1], [2], [3].
                var line = string.Format("[{0}]", Components.Count+1);
                var workOrderLine = client.CreateLineItem(NsRecordType.workOrder,
                    new NsRecordRef(NsRecordType.assemblyItem), 0, line: line);
                var workOrderLineInfo = new WorkOrderLineInfo(subAssy, workOrderLine);
                // The child work order is built with this one as its parent before the line is
                // added.
                workOrderLineInfo.WorkOrderInfo = new WorkOrderInfo(client, this, subAssy, depth + 1);
                Components.Add(workOrderLineInfo);
            }

            foreach (var material in configAssembly.Materials)
            {
                var line = string.Format("[{0}]", Components.Count + 1);
                var workOrderLine = client.CreateLineItem(NsRecordType.workOrder,
                    new NsRecordRef(NsRecordType.inventoryItem), 0, line: line);
                var workOrderLineInfo = new WorkOrderLineInfo(material, workOrderLine);
                Components.Add(workOrderLineInfo);

            }

            // Steps are numbered from 1 in operation order: three operations get 1, 2 and 3.
            int stepNumber = 1;

            foreach (var operation in configAssembly.Operations)
            {
                var routingStepLine = client.CreateLineItem(NsRecordType.manufacturingRouting,
                    new NsRecordRef(NsRecordType.manufacturingRoutingRoutingStep), 0);
                var routigStepInfo = new RoutingStepInfo(operation, routingStepLine, stepNumber, SeriesIdentifier);
                RoutingSteps.Add(routigStepInfo);
                stepNumber++;
            }

        }

        internal void SetParentTransactionProperties()
        {
            // ParentLineNum is 0 by default, so an unset value is rejected before any field is
            // written; ParentRecordRef must also be set.
            if (ParentLineNum == 0)
            {
                throw new ArgumentException("Cannot create workorders for a source line index of 0, please try again. " +
                                            "If the problem persists please contact Renlerio Support.");
            }
            WorkOrder.SetLong("sourceTransactionLine", ParentLineNum);
            WorkOrder.SetString("sourceTransactionId", ParentRecordRef.InternalId);
            // Marks the work order as a special order linked to that transaction line.
            WorkOrder.SetBoolean("specialOrder", true);

        }
    }

    public class WorkOrderLineInfo
    {

        public String UsedItemId { get; set; }
        public WorkOrderInfo WorkOrderInfo { get; set; }
        public NsProperty WorkOrderLine { get; set; }
        public NsRecordType ProductType { get; set; }
        public String Name { get; set; }
        public String ExternalId { get; set; }
        public String InternalId { get; set; }
        /// <summary>
        /// Holds the material or assembly the line was built from, so its properties stay reachable
        /// through the ConfigElement indexer.
        /// </summary>
        public ConfigElement SourceConfigElement { get; set; }

        public WorkOrderLineInfo()
        {
        }

        public WorkOrderLineInfo(ConfigMaterial configMaterial, NsProperty workOrderLine)
        {

            SourceConfigElement = configMaterial;
            WorkOrderLine = workOrderLine;
            ProductType = configMaterial["ERP_ProductType"].GetNsRecordType(NsRecordType.inventoryItem);
            UsedItemId = configMaterial.MaterialId;
            Name = configMaterial.MaterialName;
            ExternalId = configMaterial["ERP_ExternalId"];
            InternalId = configMaterial["ERP_InternalId"];

            // The line's value must be an NsObject; otherwise the cast gives null and the property
            // writes below throw.
            NsObject workOrderLineObj = WorkOrderLine.Value as NsObject;
            workOrderLineObj.Properties["item"].Value = NSEntities.ItemCache.GetNsRecordRef(configMaterial.MaterialId);
            // The description prefers CRM_ProductDesc over the material name; quantity is
            // converted to double for the record.
            workOrderLineObj.Properties["description"].Value = configMaterial["CRM_ProductDesc"] ?? configMaterial.MaterialName;
            workOrderLineObj.Properties["quantity"].Value = Convert.ToDouble(configMaterial.Quantity);

            var mappedProperties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(new SeriesIdentifier(configMaterial.SeriesId), configMaterial,
                NsRecordType.workOrderItem);

            MappedPropertyHelper.SetMappedProperties(WorkOrderLine.Value as NsObject, mappedProperties, NetSuiteSettings.Version);
        }

        public WorkOrderLineInfo(ConfigAssembly configAssembly, NsProperty workOrderLine)
        {

            SourceConfigElement = configAssembly;
            WorkOrderLine = workOrderLine;
            // Filled the same way as a material line, except the product type defaults to
            // assemblyItem and the item comes from the assembly id.
            ProductType = configAssembly["ERP_ProductType"].GetNsRecordType(NsRecordType.assemblyItem);
            UsedItemId = configAssembly.AssemblyId;
            Name = configAssembly.AssemblyName;
            ExternalId = configAssembly["ERP_ExternalId"];
            InternalId = configAssembly["ERP_InternalId"];

            NsObject workOrderLineObj = WorkOrderLine.Value as NsObject;
            workOrderLineObj.Properties["item"].Value = NSEntities.ItemCache.GetNsRecordRef(configAssembly.AssemblyId);
            workOrderLineObj.Properties["description"].Value = configAssembly["CRM_ProductDesc"] ?? configAssembly.AssemblyName;
            workOrderLineObj.Properties["quantity"].Value = Convert.ToDouble(configAssembly.Quantity);

            var mappedProperties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(new SeriesIdentifier(configAssembly.SeriesId), configAssembly,
                NsRecordType.workOrderItem);

            MappedPropertyHelper.SetMappedProperties(WorkOrderLine.Value as NsObject, mappedProperties, NetSuiteSettings.Version);
        }
    }
}
