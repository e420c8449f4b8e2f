/*
 * Asks the configurator site to clear the cache named by the token, using the identifier's proxy
 * credential. Failures are logged and then rethrown.
 */
namespace Renlerio.NetSuite.Core.Web
{
    using System;
    using System.Net;
    using Common.Network;
    using Common.Utility;
    using MPC.Common.Integration.NetSuite;

    public static class CacheInvalidator
    {
        public static void InvalidateCache(NetSuiteIdentifier nsIdentifier, CacheInvalidatorToken token)
        {
            var url = nsIdentifier.ConfiguratorRootUrl + @"/site/pages/CacheInvalidator.ashx?target=" + token;

            try
            {
                var statusCode = WebHelper.InvokeWebRequest(url, (ICredentials)null, (ICredentials)(NetworkCredential)nsIdentifier.ProxyCredential);
                // Any status other than 200 counts as a failure.
                if (statusCode != HttpStatusCode.OK)
                {
                    throw new Exception(string.Format("Unexpected response code: ({0}) {1}", (int)statusCode, statusCode));
                }
            }
            catch (Exception x)
            {
                Log.WriteException(x, "Unable to invalidate " + token + " cache.");
                // The rethrown exception keeps the original message and holds the original as its
                // InnerException.
                throw new Exception(x.Message, x);
            }
        }
    }
}
