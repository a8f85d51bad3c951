using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;
using NLog;
using Sellano.Common;
using Sellano.Common.Net;

namespace Sellano.Codec.D3
{
    /// <summary>
    /// A telnet socket channel to communicate with the codec.
    /// </summary>
    internal class TelnetChannel : IDisposable, ID3CodecIOInterface
    {
        readonly FeedbackRouter fbRouter;

        public event EventHandler OnError;
        public event EventHandler OnConnectionEstablished;
        public event EventHandler OnInit;
        public event InputHandler OnInput;

       

        volatile bool exitThread = false;
        volatile bool syncWrite = false;
        public string channelDescription;


        Socket _socket;
        NetworkStream _networkStream;
        StreamReader _reader;

        bool _initialNotificationOfConnection;
        bool _good;
        readonly string _host;
        readonly int _port;
        Thread _backgroundThread;
        string _threadName;
        bool _timeoutCalibration;
        int _timeoutDeviationAmount = 0;
        int _timeoutDeviationPercent = 0;
        int _channelFailureRate;
        long _channelId;

        object readLock;

        /// <summary>
        /// Used by SubscriptionManager to correlate log events to each channel instance.
        /// </summary>
        public long ChannelId
        {
            get { return _channelId; }
            set
            {
                _channelId = value;
                if( ServerLoggingTarget.CurrentContext == null && _channelId > 0 )
                    ServerLoggingTarget.CurrentContext = _channelId;
            }
        }

        public int readTimeout = 2000;

        public int TimeOutValue
        {
            get { return readTimeout; }
            set
            {
                if (_timeoutCalibration && value < readTimeout)
                    return;//can't calibrate to a faster response. Not likely.
                readTimeout = value;
            }
        }

        public bool TimeoutCalibration
        {
            get { return _timeoutCalibration; }
            set { _timeoutCalibration = value; }
        }

        public int TimeoutDeviationAmount
        {
            get { return _timeoutDeviationAmount; }
            set { _timeoutDeviationAmount = value; }
        }

        public int TimeoutDeviationPercent
        {
            get { return _timeoutDeviationPercent; }
            set { _timeoutDeviationPercent = value; }
        }

        public int ChannelFailureRate
        {
            get { return _channelFailureRate; }
            set { _channelFailureRate = value; }
        }

        StringBuilder _response = new StringBuilder();
        DateTime _lastAttempt = System.DateTime.Now.AddHours(-1);
        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();




        /// <summary>
        /// Constructs a new socket channel to the given host and port.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public TelnetChannel(string host, int port, string username, string password)
        {

            logger.Trace("TelnetChannel starting...");

            readLock = new object();

            fbRouter = new FeedbackRouter();

            _host = host;
            _port = port;
			
			if (ServerLoggingTarget.CurrentContext != null)
			{
				_channelId = Convert.ToInt32(ServerLoggingTarget.CurrentContext);
			}			
			
			 

			
            EndOfDataMarkers = new List<string>();

            CreateConnection();
            _initialNotificationOfConnection = false;

        }

        #region interface

        /// <summary>
        /// On making a new connection, start the read thread.
        /// </summary>
        void CreateConnection()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            try
            {

                _socket = SocketUtil.ConnectSocket(_host, _port);
                _networkStream = new NetworkStream(_socket);
                _good = true;

            }
            catch (Exception ex)
            {
                logger.Error(ex, "CreateConnection() error.");
                throw new Exception(ex.Message);
            }
            _reader = new StreamReader(_networkStream, System.Text.Encoding.UTF8);

            _backgroundThread = new Thread(BackgroundRead)
            {
                IsBackground = true,
                Name = "TelnetChannel_" + this.ChannelId
            };

            _backgroundThread.Start();

            //Only connection that is needed
            Thread.Sleep(500);//this is the previous login wait.

            if (OnInit != null)
                OnInit(this, EventArgs.Empty);

            if (OnConnectionEstablished != null)
            {
                OnConnectionEstablished(this, EventArgs.Empty);
                _initialNotificationOfConnection = true;
            }

        }


        //Blocks until expected string or timeout
        protected bool Expect(List<string> expectedList)
        {
            logger.Trace("{0} started. ", LogHelper.LogMethod());
            if (_channelFailureRate != 0)
            {
                Random rnd = new Random();
                if (rnd.Next(100) < _channelFailureRate)
                {
                    logger.Debug("Telnet SIMULATED CHANNEL FAILURE. {0}", LogHelper.LogLine());
                    Thread.Sleep(1000);
                    throw new Exception("channel failure");
                }

            }


            if (_timeoutDeviationAmount != 0)
            {
                Random rnd = new Random();
                if (rnd.Next(100) < _timeoutDeviationPercent)
                {
                    logger.Debug("SIMULATED TIMEOUT DELAY: {0} channel, +{1} ms. {2}", channelDescription, _timeoutDeviationAmount, LogHelper.LogLine());
                    Thread.Sleep(1000);
                    throw new Exception("Read Timeout");
                }

            }


            if (expectedList == null || expectedList.Count == 0) // just see if we have some or just take what's in the buffer
            {
                //not the best, but it works for now.
                if (_response.Length <= 0)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        Thread.Sleep(100);
                        if (_response.Length > 0)
                            break;
                    }
                }
                return (_response.Length > 0);
            }

            DateTime timeout = DateTime.Now.AddMilliseconds(readTimeout);
            if (readTimeout == 0)
                timeout = System.DateTime.MaxValue;

            int lastResponseLength = -1;
            bool found = false;
            do
            {
                string candidateResponse;
                lock (readLock)
                {
                    candidateResponse = _response.ToString();
                }

                if (candidateResponse.Length == lastResponseLength)
                {

                    //The response length keeps growing. Need to take a breather to wait for it to stop
                    //at which time we can go further.
                    Thread.Sleep(75);
                }
                else
                {

                    foreach (string str in expectedList)
                    {
                        found = (candidateResponse.IndexOf(str) >= 0);
                        if (found)
                        {
                            //Sleep to clear FD comments and to really, really make sure the closing tag came in. Really important.
                            Thread.Sleep(15);
                            break;
                        }
                        lastResponseLength = candidateResponse.Length;
                    }
                }
                if (found) // found the string we are looking for
                    break;
                else if (DateTime.Now.CompareTo(timeout) >= 0)
                {
#if DEBUG
                    logger.Debug("Telnet timeout. Not found. Length3: {0} [{1}]", _response.Length,
                        channelDescription ?? "null description or not a codec");
#endif
                    break; // time is up
                }
            }
            while (!found);


            return found;
        }
        #endregion

        public List<string> EndOfDataMarkers
        {
            get;
            private set;

        }


        /// <summary>
        /// Returns everything from the buffer up to and including
        /// one of the expectedResponses
        /// </summary>
        /// <param name="expectedList"></param>
        public string ReadUntil(List<string> expectedList)
        {
            logger.Trace("{0} started. ", LogHelper.LogMethod());
            var ok = this.Expect(expectedList);
            if (!ok)
                return null;

            string buf;
            lock (readLock)
            {
                buf = this._response.ToString();
                this._response = new StringBuilder();
            }

            return buf;
        }



        public void Write(string message)
        {
            logger.Trace("TelnetChannel ({0}) write: {1}", channelDescription, message);
            bool oldGood = _good;
            if (!this._good)
                this.CreateConnection();


            try
            {
                byte[] b = Encoding.ASCII.GetBytes(message + Environment.NewLine);
                this._networkStream.Write(b, 0, b.Length);
            }
            catch (Exception ex)
            {
                logger.Error(ex, string.Format("Telnet write failed ({0}): {1}.", channelDescription, ex.Message));
                this._good = false;
                if (OnError != null)
                {
                    OnError(this, EventArgs.Empty);
                }
            }

            //If the state is bad and it wasn't bad before, notify it is good.
            if ((!oldGood && _good) || !_initialNotificationOfConnection)
            {
                if (OnConnectionEstablished != null)
                {
                    OnConnectionEstablished(this, EventArgs.Empty);
                    this._initialNotificationOfConnection = true;

                }
            }


        }

        #region background read
        void BackgroundRead()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            _threadName = Thread.CurrentThread.Name;
            ServerLoggingTarget.CurrentContext = this._channelId;
            var exceptionThrown = false;

            try
            {
                while (!exitThread)
                {
                    string s = _reader.ReadLine();

                    // end of stream: the remote side closed the connection
                    if (s == null)
                        throw new IOException("Connection closed by the remote side.");

                    if (string.IsNullOrEmpty(s))
                        continue;

                
                    lock (readLock)
                    {
                        _response.Append(s);
                        _response.Append(System.Environment.NewLine);


                        if (OnInput != null && !syncWrite)
                        {
                            var captured = _response.ToString();
                            _response = new StringBuilder();//this needs to be atomic.
                            OnInput(captured);

                        }
                    }

                }
            }

            catch (Exception ex)
            {
                exceptionThrown = true;
                this._good = false;
                logger.Error(ex, string.Format("{0} telnet read thread terminated due to exception.", this.ChannelDescription));
            }
            finally
            {
                if (OnError != null && !exitThread && exceptionThrown)
                {
                    OnError(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        public string ChannelDescription
        {
            get
            {
                return channelDescription;
            }
            set
            {
                channelDescription = value;
            }
        }

        public string GetConnectionInfo()
        {
            logger.Trace("{0} started. Parameters: host: ({1}), port: ({2})", LogHelper.LogMethod(), _host, _port.ToString());
            return String.Format("{0}:{1}", _host, _port.ToString());
            
        }

        #region ICodecIOInterface Members

        EventHandler ID3CodecIOInterface.OnError
        {
            get { return this.OnError; }
            set { this.OnError = value; }
        }

        EventHandler ID3CodecIOInterface.OnConnectionEstablished
        {
            get { return this.OnConnectionEstablished; }
            set { this.OnConnectionEstablished = value; }
        }

        EventHandler ID3CodecIOInterface.OnInit
        {
            get { return this.OnInit; }
            set { this.OnInit = value; }
        }

        InputHandler ID3CodecIOInterface.OnInput
        {
            get { return this.OnInput; }
            set { this.OnInput = value; }
        }

        public void ioWrite(string command)
        {
            logger.Trace("{0} started. Parameters: command: ({1})", LogHelper.LogMethod(), command);
            if (exitThread)
                return;
            this.Write(command);
        }

        public string ioRead()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            string str = this.ReadUntil(null);
            return str;
        }


        #endregion

        public string ioRead(string endOfData)
        {
            logger.Trace("{0} started. Parameters: endOfData: ({1})", LogHelper.LogMethod(), endOfData);
            string str = this.ReadUntil(new List<string> { endOfData });
            return str;

        }


        public string ioWriteSync(string cmd)
        {
            logger.Trace("Sending {0}", cmd);
            if (exitThread)
                return null;
            try
            {
                this.syncWrite = true;
                this.ioWrite(cmd);

                //if no end of markers resond within 500 ms, return a null sync.
                if (this.EndOfDataMarkers.Count == 0)
                    Thread.Sleep(500);

                string response = this.ReadUntil(this.EndOfDataMarkers);
                if (response == null)
                    return null;


                if (response.Contains("Error"))
                {
                    logger.Debug("({0}) Error response for command: {1} \nResponse: {2}",
                        channelDescription, cmd, response);
                }
                byte[] ba = System.Text.Encoding.UTF8.GetBytes(response.ToCharArray());
                MemoryStream ms = new MemoryStream(ba);

                StreamReader sr = new StreamReader(ms);
                string res = sr.ReadToEnd();
                return res;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ioWriteSync error.");
                throw ex;
            }
            finally
            {
                this.syncWrite = false;
            }
        }


        public void ioFlush()
        {
            logger.Trace("TelnetChannel ({0}) ioFlush",
                    channelDescription);
            // the read thread owns the reader: drop the response text that it has gathered
            lock (this.readLock)
            {
                this._response = new StringBuilder();
            }
        }

        public void ioClose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            this.Dispose();
        }

        #region IDisposable Members

        public void Dispose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            if (exitThread)
                return;
            exitThread = true;

            //hard close down on the socket resources.
            _networkStream.Flush();
            _networkStream.Close();
            _networkStream.Dispose();
            _socket.Disconnect(false);
            _socket.Close();
            _socket.Dispose();


            readTimeout = 200;
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(1000);
                if (!_backgroundThread.IsAlive)
                    break;

            }

            if (_backgroundThread.IsAlive)
            {
                logger.Error("Aborting thread {0} ({1})", _threadName, _channelId);
                _backgroundThread.Abort();
            }

            OnError = null;
            OnInit = null;
            OnConnectionEstablished = null;
            OnInput = null;

            _reader.Dispose();
            _networkStream.Dispose();
        }

        #endregion

     

        public void RegisterFeedbackSplit(string splitStr)
        {
            logger.Trace("{0} started. Parameters: splitStr: ({1})", LogHelper.LogMethod(), splitStr);
            this.fbRouter.RegisterDataRouting(splitStr);
        }
    }
}
