/*
 * Integration contract that lists work orders, then creates work orders from CreateBomInfo inputs
 * and returns CreateWorkOrderResponse entries.
 */
using System.Collections.Generic;
using Renlerio.NetSuite.Core.Business.Manufacturing;

namespace Renlerio.NetSuite.Core
{
    public interface INsIntegrator
    {
        List<CreateWorkOrderInfo> GetWorkOrders();
        CreateWorkOrderResponse[] CreateWorkOrders(IList<CreateBomInfo> createBomInfos);
    }
}
