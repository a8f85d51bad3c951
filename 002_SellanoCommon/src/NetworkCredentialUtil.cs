using System.Net;

namespace Sellano.Common
{
    public class NetworkCredentialUtil
    {
        /// <summary>
        /// Creates a credential; a user name given as DOMAIN\user sets the domain
        /// </summary>
        public static NetworkCredential Instantiate(string username, string password)
        {
            int i = username.IndexOf('\\');
            if (i > 0)
            {
                return new NetworkCredential(username.Substring(i + 1), password, username.Substring(0, i));
            }
            return new NetworkCredential(username, password);
        }
    }
}
