using System.Net;

namespace Sellano.Common
{
    public class ProxyUtility
    {
        public static void SetProxy(string server, string port, bool bypassLocal, string username, string password)
        {
            if (string.IsNullOrEmpty(server) == false)       // User has designated a Proxy Server
            {
                if (string.IsNullOrEmpty(port))
                    port = "80";

                var proxyAddress = string.Format("http://{0}:{1}", server, port);
                var webProxy = new WebProxy(proxyAddress, bypassLocal);
                WebRequest.DefaultWebProxy = webProxy;
            }
            else     // User wants to piggy-back off local Proxy Server
            {
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }

            SetCredential(username, password);
        }

        public static void SetCredential(string username, string password)
        {
            // Both a user name and a password are needed. If either is empty, any earlier
            // credentials are cleared.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                WebRequest.DefaultWebProxy.Credentials = null;
            }
            else
            {
                WebRequest.DefaultWebProxy.Credentials = NetworkCredentialUtil.Instantiate(username, password);
            }
        }

        public static void SetBypassList(string[] hosts)
        {
            // The bypass list only applies when the current default is a WebProxy; otherwise the
            // call does nothing.
            if (WebRequest.DefaultWebProxy is WebProxy)
            {
                var webProxy = (WebProxy)WebRequest.DefaultWebProxy;
                webProxy.BypassList = hosts;
            }
        }

    }
}
