/*
 * Holds the outcome of one work order creation: its number, item, result and any exception.
 */
using System;

namespace Renlerio.NetSuite.Core
{
    public class CreateWorkOrderResponse
    {
        public string WorkOrderNumber { get; set; }

        public string ItemId { get; set; }

        public CreateWorkOrderResult Result { get; set; }

        public Exception Exception { get; set; }
    }
}
