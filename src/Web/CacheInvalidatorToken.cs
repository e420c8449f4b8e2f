/*
 * Cache invalidation targets numbered None 0 through All 4; the values run in sequence, so they
 * are not combinable flags.
 */
using Renlerio.NetSuite.Core.Web;
using System.Web;

namespace Renlerio.NetSuite.Core.Web
{
    public enum CacheInvalidatorToken
    {
        None = 0,
        // ReSharper disable once InconsistentNaming
        ContextProperties = InboundProperties,
        InboundProperties = 1,
        MappedProperties = 2,
        CustomProperties = 3,
        All = 4
    }
}
