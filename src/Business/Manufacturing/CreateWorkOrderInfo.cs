/*
 * Carries one work order's identifiers, item, location, whole-unit quantity and source-document
 * references; work order, item and location each hold both an ID and an internal ID.
 */
namespace Renlerio.NetSuite.Core.Business.Manufacturing
{
    public class CreateWorkOrderInfo
    {
        public string WorkOrderId { get; set; }
        public string WorkOrderInternalId { get; set; }
        public string ItemId { get; set; }
        public string ItemInternalId { get; set; }
        public string LocationId { get; set; }
        public string LocationInternalId { get; set; }
        public long Quantity { get; set; }
        public string CreatedFromId { get; set; }
        public string CreatedFromDocNumber { get; set; }
        public string CreatedFromLineId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Typed as object and not read anywhere in this class.
        /// </summary>
        public object BindingState { get; set; }
    }
}
