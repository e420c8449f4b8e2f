namespace Renlerio.MPC.Common.Integration.NetSuite
{
    /// <summary>
    /// Identifies a NetSuite account, the role to log in with and the API version.
    /// </summary>
    public interface INetSuiteIdentifier
    {
        string Account { get; }

        string RoleId { get; }

        NsVersion Version { get; }

        /// <summary>
        /// Gets the version as the service proxy names it, for example "Ns2016.2".
        /// </summary>
        string VersionString { get; }
    }
}
