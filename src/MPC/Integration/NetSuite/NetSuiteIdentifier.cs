namespace Renlerio.MPC.Common.Integration.NetSuite
{
    using System.Net;

    /// <summary>
    /// A NetSuite account identifier, with the configurator site it works with.
    /// </summary>
    public class NetSuiteIdentifier : INetSuiteIdentifier
    {
        public string Account { get; set; }

        public string RoleId { get; set; }

        public NsVersion Version { get; set; }

        public string VersionString
        {
            get { return "Ns" + Version.ToString().TrimStart('N', 's', 'v').Replace('_', '.'); }
        }

        /// <summary>
        /// Gets or sets the configurator's root URL, with no trailing slash.
        /// </summary>
        public string ConfiguratorRootUrl { get; set; }

        /// <summary>
        /// Gets or sets the credential for the web proxy between this host and the configurator.
        /// </summary>
        public ICredentials ProxyCredential { get; set; }
    }
}
