using System.Net.Sockets;

namespace Sellano.Common.Net
{
    public class SocketUtil
    {
        /// <summary>
        /// Opens a TCP connection to host and port
        /// </summary>
        public static Socket ConnectSocket(string host, int port)
        {
            var client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch
            {
                // Closing on failure frees the client. On success the caller owns the returned
                // socket and must close it.
                client.Close();
                throw;
            }
            return client.Client;
        }
    }
}
