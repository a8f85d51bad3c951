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
            client.Connect(host, port);
            return client.Client;
        }
    }
}
