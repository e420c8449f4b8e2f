namespace Renlerio.Common.Network
{
    using System.Net;

    public static class WebHelper
    {
        /// <summary>
        /// Sends a GET request and returns the response's status code, whether it succeeded or not.
        /// Failures with no response, such as a refused connection, throw WebException.
        /// </summary>
        public static HttpStatusCode InvokeWebRequest(string url, ICredentials credentials, ICredentials proxyCredentials)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Credentials = credentials;
            if (proxyCredentials != null && request.Proxy != null)
            {
                request.Proxy.Credentials = proxyCredentials;
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    return response.StatusCode;
                }
            }
        }
    }
}
