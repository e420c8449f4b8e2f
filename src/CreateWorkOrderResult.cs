/*
 * Outcome codes for one work order creation; Success is 0, the default value.
 */
namespace Renlerio.NetSuite.Core
{
    public enum CreateWorkOrderResult
    {
        Success,
        Failure,
        Skipped
    }
}
