namespace Renlerio.NetSuite.Core.Entities
{
    using Config;
    using MPC.Common.Integration.NetSuite;

    public class SalesLineInfo
    {
        #region Properties

        /// <summary>
        /// Return the Source Config Option this line is associated with from the Entity
        /// </summary>
        public ConfigOption SourceConfigOption { get; set; }

        /// <summary>
        /// Return the NsProductType derived from Config
        /// </summary>
        public NsRecordType ProductType { get; set; }

        /// <summary>
        /// Return the WorkOrderInfo object that is populated if this sales line is associated with a work order
        /// </summary>
        public WorkOrderInfo WorkOrderInfo { get; set; }

        /// <summary>
        /// Return the Description to be populated on the line
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Return the Notes to be populated on the line
        /// </summary>
        public string Notes { get; set; }
        /// <summary>
        /// Return the Price to be populated on the line
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Return the Quantity to be populated on the line
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Return the ExistingLine which might exist on the Entity being save
        /// </summary>
        public NsProperty ExistingLine { get; set; }

        /// <summary>
        /// Return the newly constructed line which will be saved to the Entity
        /// </summary>
        public NsProperty NewLine { get; set; }

        /// <summary>
        /// Return the LineNumber for this sales line
        /// </summary>
        public string ConfigLineNo { get; set; }

        /// <summary>
        /// Return the NestedLineNumber for this sales line
        /// </summary>
        public string NestedLineNo { get; set; }

        /// <summary>
        /// Return the ExternalId for this SalesLine (for Options who specify sourcing the Item from an External System)
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Return the InternalId for this SalesLine (for Options who specify sourcing the Item from an External System)
        /// </summary>
        public string InternalId { get; set; }

        public string UsedItemId { get; set; }

        #endregion

        #region Constructor
        
        public SalesLineInfo(ConfigOption option, string nestedLineNumber, WorkOrderInfo workOrderInfo)
        {
            SourceConfigOption = option;
            WorkOrderInfo = workOrderInfo;

            // This is the plain line number of the option. NestedLineNo holds the dotted path that
            // is used for matching.
            ConfigLineNo = option.ConfigLineNo.ToString();

            NestedLineNo = nestedLineNumber;

            Description = option.UsedOptionDesc;
            Price = option.UsedUnitPrice;
            Quantity = option.Quantity;
            Notes = option["ERP_Note"];

            // Uses inventoryItem when ERP_ProductType does not give a record type.
            ProductType = option["ERP_ProductType"].GetNsRecordType(NsRecordType.inventoryItem);

            ExternalId = option["ERP_ExternalId"];
            InternalId = option["ERP_InternalId"];

            UsedItemId = option.UsedOptionId;
        }

        #endregion
    }
}
