namespace Renlerio.NetSuite.Core.Entities
{
    using Common;
    using Config;
    using MPC.Common.Integration.NetSuite;
    using MPC.Common.Integration.NetSuite.Configuration;

    public class RoutingStepInfo
    {
        /// <summary>
        /// Return the OperationName
        /// </summary>
        public string OperationName { get; set; }

        /// <summary>
        /// Return the Operation Sequence of the associated Config
        /// </summary>
        public int OperationSequence { get; set; }

        /// <summary>
        /// Return the Setup Time from the Source Config Line
        /// </summary>
        public double SetupTime { get; set; }

        /// <summary>
        /// Return the Run Rate from the Source Config Line
        /// </summary>
        public double RunRate { get; set; }

        /// <summary>
        /// Return the ManufacturingWorkCenter from the Source Config Line
        /// </summary>
        public string ManufacturingWorkCenter { get; set; }

        /// <summary>
        /// Return the ManufacturingCostTemplate from the Source Config Line
        /// </summary>
        public string ManufacturingCostTemplate { get; set; }

        /// <summary>
        /// Return the Series Identifier of the associated Config
        /// </summary>
        public SeriesIdentifier SeriesIdentifier { get; set; }

        /// <summary>
        /// Return the Routing Step from the Configuration used for Mapping
        /// </summary>
        public NsProperty RoutingStep { get; set; }

        /// <summary>
        /// The NS Record Type associated with the Routing Step
        /// </summary>
        public NsRecordType ProductType { get; set; }

        public RoutingStepInfo()
        {
            
        }

        /// <summary>
        /// Constructor used to build a routing Step from Config
        /// </summary>
        /// <param name="configOperation"></param>
        /// <param name="routeStep"></param>
        /// <param name="routeIndex"></param>
        /// <param name="seriesIdentifier"></param>
        public RoutingStepInfo(ConfigOperation configOperation, NsProperty routeStep, int routeIndex, SeriesIdentifier seriesIdentifier)
        {
            OperationName = configOperation.OperationName;
            // A missing attribute counts as 0, but a present non-numeric value makes double.Parse
            // throw. The XML writes numbers with a point whatever the culture.
            SetupTime = double.Parse(configOperation["ERP_SetupTime"] ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            RunRate = double.Parse(configOperation["ERP_RunRate"] ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            ManufacturingWorkCenter = configOperation["ERP_WorkCenter"];
            ManufacturingCostTemplate = configOperation["ERP_CostTemplate"];
            RoutingStep = routeStep;
            ProductType = NsRecordType.manufacturingRouting;
            OperationSequence = routeIndex;
            SeriesIdentifier = seriesIdentifier;

            // Values are written into the step only when it has a value, and each Set call only
            // changes a field already present with the matching type.
            if (RoutingStep?.Value != null)
            {
                RoutingStep.NsObjectValue.SetString("operationName", OperationName);
                RoutingStep.NsObjectValue.SetLong("operationSequence", OperationSequence);

                RoutingStep.NsObjectValue.SetDouble("setupTime", SetupTime);
                RoutingStep.NsObjectValue.SetDouble("runRate", RunRate);
                // A work center is an entity group. Both references use the raw attribute strings as
                // internal ids, which may be null.
                RoutingStep.NsObjectValue.SetNsRecordRef("manufacturingWorkCenter", new NsRecordRef(NsRecordType.entityGroup, ManufacturingWorkCenter));
                RoutingStep.NsObjectValue.SetNsRecordRef("manufacturingCostTemplate", new NsRecordRef(NsRecordType.manufacturingCostTemplate, ManufacturingCostTemplate));

                // Mapped properties are applied last, so they overwrite the fields set just above.
                var properties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(SeriesIdentifier, configOperation, NsRecordType.manufacturingRoutingRoutingStep);
                MappedPropertyHelper.SetMappedProperties(RoutingStep.Value as NsObject, properties, NetSuiteSettings.Version);
            }
        }
    }
}
