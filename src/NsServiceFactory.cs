/*
 * Picks the proxy implementation for the credential's NetSuite version string, loads that type by
 * reflection, creates it and gives it the credentials before returning it. Every listed version,
 * Ns2012.2 through Ns2018.2, resolves to the same implementation. Any other string throws
 * VersionNotFoundException.
 */
namespace Renlerio.NetSuite.Core
{
    using System;
    using System.Data;

    /// <summary>
    /// NetSuite service factory
    /// </summary>
    public class NsServiceFactory
    {
        /// <summary>
        /// Create an INsServiceProxy for the version of the credential's identifier.
        /// </summary>
        /// <param name="credential">Proxy credentials.</param>
        public static INsServiceProxy CreateServiceProxy(NsServiceCredential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential", "Credentials cannot be NULL.");
            }

            string implName;

            // Identifier cannot be null here, because both public NsServiceCredential constructors
            // reject a null identifier.
            switch (credential.Identifier.VersionString)
            {
                case "Ns2012.2":
                case "Ns2013.1":
                case "Ns2013.2":
                case "Ns2014.1":
                case "Ns2014.2":
                case "Ns2015.1":
                case "Ns2015.2":
                case "Ns2016.1":
                case "Ns2016.2":
                case "Ns2017.1":
                case "Ns2017.2":
                case "Ns2018.1":
                case "Ns2018.2":
                    implName = "Renlerio.NetSuite.Core.Sdk.NsServiceProxy, Renlerio.NetSuite.Core.Sdk";
                    break;
                default:
                    throw new VersionNotFoundException(String.Format("NetSuite version {0} is not supported.", credential.Identifier.VersionString));
            }

            // Type.GetType returns null when the assembly or type cannot be found, and that case
            // is turned into a clear error.
            var impl = Type.GetType(implName);

            if (null == impl) throw new InvalidOperationException("Unable to create NetSuite service proxy; missing dependency.  Expected type: " + implName);
            // The implementation needs a public parameterless constructor.
            var proxy = (INsServiceProxy)Activator.CreateInstance(impl);
            proxy.SetCredentials(credential);

            return proxy;
        }
    }
}
