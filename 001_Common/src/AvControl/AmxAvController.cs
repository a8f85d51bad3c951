/*
 * Sends text commands to a networked AV controller over TCP and opens a new connection for each
 * command. SendCommand chains each command onto a shared task, so commands run one after another
 * in the order they were submitted, without blocking the caller. BackgroundSend connects to the
 * host and port from the controller info, reads the controller's greeting, writes the command,
 * then reads the reply and counts it as accepted if it contains "OK". Exceptions are caught and
 * logged inside BackgroundSend, so callers never see a failed send.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellano.Common;
using Sellano.Common.Net;

namespace Sellano.Codec.AvControl
{
    internal class AmxAvController : AvControllerBase
    {
        private readonly AvControllerInfo _info;
        /// <summary>
        /// Read timeout in milliseconds, applied to each new stream when it is opened, so a change
        /// takes effect from the next command on.
        /// </summary>
        public int ReadTimeout = 2000;
        private readonly object _sendingLock = new object();
        /// <summary>
        /// Tail of the command chain. It starts as an already completed task, so the first queued
        /// command runs at once.
        /// </summary>
        private Task _sending = Task.FromResult(0);

        public AmxAvController(AvControllerInfo info)
        {
            logger.Trace("Amx Av Controller starting...");
            _info = info;
        }

        public override void SendCommand(string cmd)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1})", LogHelper.LogMethod(), cmd);
            // one command after the other, in the order they were sent
            lock (_sendingLock)
            {
                // The continuation runs whatever the previous task's outcome was, so one failed
                // command does not stop later ones. The lock stops two callers from chaining onto
                // the same tail, which would let their sends run at the same time.
                _sending = _sending.ContinueWith(t => { BackgroundSend(cmd); }, TaskScheduler.Default);
            }
        }


        private void BackgroundSend(string cmd)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1})", LogHelper.LogMethod(), cmd);
            // Locking the instance serializes the socket exchange itself, as a second guard on
            // ordering.
            lock (this)
            {
                try
                {
                    // Passing true gives the stream ownership of the socket, so disposing the
                    // stream also closes the connection.
                    using (var networkStream = new NetworkStream(SocketUtil.ConnectSocket(_info.Host, _info.Port), true))
                    {
                        networkStream.ReadTimeout = ReadTimeout;

                        // The controller must speak first. An empty or null greeting is treated as
                        // a failed connection, and the command is not written.
                        var response = ReadFrom(networkStream);
                        if (!string.IsNullOrEmpty(response))
                        {
                            logger.Debug("Connected to AMX controller {0}. {1}", _info.Host, LogHelper.LogLine());

                            logger.Debug("Sending a command: {0}. {1}", cmd, LogHelper.LogLine());
                            WriteTo(networkStream, cmd);
                            response = ReadFrom(networkStream);
                            // Success is judged only by the substring "OK" appearing anywhere in
                            // the reply.
                            if (response.Contains("OK"))

                            {
                                logger.Debug("Command {0} executed  successfully. {1}", cmd, LogHelper.LogLine());
                            }
                            else
                            {
                                logger.Error("Command {0} not recognized.\nResponse: {1}", cmd, response);
                            }
                        }
                        else
                        {
                            logger.Error("Socket connection to AV controller failed." + ReadFrom(networkStream));
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "AVController communication error.");
                    return;
                }
            }
        }

        private void WriteTo(NetworkStream networkStream, string input)
        {
            logger.Trace("{0} started. Parameters: networkStream: (empty - {1}), input: ({2})", LogHelper.LogMethod(),
                networkStream == null, input);
            // If the stream cannot write, the command is skipped without any log or error.
            if (networkStream.CanWrite)
            {
                Byte[] sendBytes = Encoding.UTF8.GetBytes(input);
                networkStream.Write(sendBytes, 0, sendBytes.Length);
            }
        }

        private string ReadFrom(NetworkStream networkStream)
        {
            logger.Trace("{0} started. Parameters: networkStream: (empty - {1})", LogHelper.LogMethod(),
                networkStream == null);
            if (networkStream.CanRead)
            {
                var readBytes = new Byte[1024];
                Int32 numberOfBytesRead = 0;

                var myCompleteMessage = new StringBuilder();

                // The first Read blocks for up to ReadTimeout. After that the loop continues only
                // while bytes are already buffered, so the message ends at the first moment no
                // data is waiting. Chunks are at most 1024 bytes, each decoded as UTF-8.
                do
                {
                    numberOfBytesRead = networkStream.Read(readBytes, 0, readBytes.Length);

                    myCompleteMessage.AppendFormat("{0}", Encoding.UTF8.GetString(readBytes, 0, numberOfBytesRead));
                } while (networkStream.DataAvailable);

                return myCompleteMessage.ToString();
            }

            // A null return means the stream was not readable.
            return null;
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
