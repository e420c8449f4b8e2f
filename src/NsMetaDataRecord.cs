namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Describes the properties of one record type; service proxies fill its properties.
    /// </summary>
    public sealed class NsMetaDataRecord : NsObjectBase
    {
    }
}
