/*
 * Outcome of one work order creation: the result code, an error message and the new work order's
 * IDs.
 */
namespace Renlerio.NetSuite.Core.Business.Manufacturing
{
    public class CreateWorkOrderResponse
    {
        public CreateWorkOrderResult Result { get; set; }
        public string Error { get; set; }
        public string CreatedWorkOrderId { get; set; }
        public string CreatedWorkOrderInternalId { get; set; }
    }
}
