// AMX controller stand-in: an AV controller is a device and is not rebuilt. This plain stand-in listens on
// 127.0.0.1, sends a greeting to each connection, answers "OK" to the vcontrol commands it knows and an error to
// others. Start by hand: mono CodecStandIn.exe --amx <port>
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Sellano.Stubs
{
    /// <summary>
    /// Bytes are gathered one by one until a semicolon; the trimmed command goes into Received
    /// under its lock and gets OK only if Known matches it whole. Each connection has its own
    /// background thread; the accept loop ends when Dispose stops the listener.
    /// </summary>
    public class AmxStandIn : IDisposable
    {
        private static readonly Regex Known = new Regex(
            @"^vcontrol\.(system\.power\.(on|off)|source<\w+>\.(zoom\.(in|out)\.(press|release)|(play|stop|back|forward|pause)\.press));$");

        private readonly TcpListener _listener;

        /// <summary>
        /// The commands received, in order
        /// </summary>
        public readonly List<string> Received = new List<string>();

        public AmxStandIn(string host, int port)
        {
            _listener = new TcpListener(IPAddress.Parse(host), port);
        }

        public void Start()
        {
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true, Name = "AmxStandIn" }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                Send(stream, "Welcome to the AMX controller\r\n");
                var command = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    command.Append((char)b);
                    if (b != ';')
                    {
                        continue;
                    }
                    string text = command.ToString().Trim();
                    command.Clear();
                    lock (Received)
                    {
                        Received.Add(text);
                    }
                    Send(stream, Known.IsMatch(text) ? "OK\r\n" : "ERROR unknown command\r\n");
                }
            }
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
