/*
 * Opens an SSH shell session in its constructor and gives callers plain-text Read, Write and
 * Disconnect over it. The client offers keyboard-interactive and password authentication with the
 * same username and password, then connects at once. It opens one shell stream that every read and
 * write uses. A failed connection surfaces as an exception from the constructor.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.IO;
using System.Reflection;
using Sellano.Common;

namespace Sellano.Codec
{
    public class SshStream
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        SshClient client;
        ShellStream sshShellStream;

        public SshStream(string host, string username, string password)
            : this(host, 22, username, password)
        {
        }

        public SshStream(string host, int port, string username, string password)
        {
            Assembly _assembly;
            Stream _stream;
            _assembly = Assembly.GetExecutingAssembly();
            _stream = _assembly.GetManifestResourceStream("Sellano.Codec.sellano-private-key-openssh");

            var keyFile = new PrivateKeyFile(_stream, "<key-passphrase>");
            var keyboardInteractiveAuthenticationMethod = new KeyboardInteractiveAuthenticationMethod(username);
            // The keyboard-interactive handler answers only prompts whose text contains "password"
            // in any letter case, giving each one the supplied password; other prompts get no
            // response.
            keyboardInteractiveAuthenticationMethod.AuthenticationPrompt += (o, e) =>
                {
                    foreach (AuthenticationPrompt prompt in e.Prompts)
                    {
                        if (prompt.Request.ToUpper().Contains("PASSWORD"))
                        {
                            prompt.Response = password;
                        }
                    }
                };
            var passwordAuthenticationMethod = new PasswordAuthenticationMethod(username, password);
            // Both authentication methods are offered to the server for the same user.
            var connectionInfo = new ConnectionInfo(host, port, username, keyboardInteractiveAuthenticationMethod, passwordAuthenticationMethod);

            client = new SshClient(connectionInfo);
            client.ErrorOccurred += new EventHandler<ExceptionEventArgs>(OnErrorOccurred);
            client.Connect();
            // Terminal type "tty", 80 columns by 24 rows, 800 by 600 pixels, with a 1024-byte
            // buffer.
            sshShellStream = client.CreateShellStream("tty", 80, 24, 800, 600, 1024);
        }

        private void OnErrorOccurred(object sender, ExceptionEventArgs exceptionEventArgs)
        {
            logger.Debug("Ssh Stream error. Exception - {0}. {1}", exceptionEventArgs.Exception, LogHelper.LogLine());
        }

        public String Read()
        {
            // SshChannel's reader loop sleeps and retries whenever this returns empty text.
            return sshShellStream.Read();
        }

        public void Write(String data)
        {
            // A newline is appended to every write, so callers pass a command without its line
            // ending.
            sshShellStream.Write(data + "\n");
        }

        public void Disconnect()
        {
            try
            {
                // Disconnect is skipped when the client is already disconnected, but the error
                // handler is still detached; exceptions are logged, not thrown.
                if (client.IsConnected)
                {
                    client.Disconnect();
                }
                // Removing with a new delegate instance works because delegates to the same method
                // on the same object compare equal.
                client.ErrorOccurred -= new EventHandler<ExceptionEventArgs>(OnErrorOccurred);
            }
            catch (Exception e)
            {
                logger.Error(e, "SshStream exception.");
            }
        }
    }
}
