/*
 * Sends codec commands over HTTP instead of a stream: a command string such as "GET /path" is
 * split into a verb and a path, and the path is requested through an HttpInterface set up in the
 * constructor with the credentials and read timeout. ioWrite and ioWriteSync both run the request
 * at once under a lock and keep the body in _lastResponse. ioRead returns that body until a later
 * write replaces it or ioFlush clears it. GET requests are retried and the failure is rethrown,
 * while POST and feedback splitting throw NotSupportedException.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Sellano.Common;

namespace Sellano.Codec.D3.IO
{
    /// <summary>
    /// Represents an HTTP channel to a codec interface
    /// </summary>
    internal class HttpRestChannel : IDisposable, ID3CodecIOInterface
    {
        #region Constants
        const int MIN_TIMEOUT_VALUE = 2000;
        const string METHOD_GET = "GET";
        const string METHOD_POST = "POST";
        #endregion

        /// <summary>
        /// Logger used to log information
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Implement ID3CodecIOInterface

        #region Private Fields
        private long _channelId;
        private string _host;
        private string protocol;
        private string _username;
        private string _password;
        private HttpInterface httpInterface;
        private string _lastResponse;
        #endregion Private Fields

        #region Public Properties

        public string ChannelDescription { get; set; }

        public int ChannelFailureRate { get; set; }

        public long ChannelId 
        { 
            get { return this._channelId; }
            set 
            {   
                this._channelId = value;

                // The logging context is claimed only if no other channel has set it and the id is
                // positive, so an id of 0 never becomes the context.
                if (ServerLoggingTarget.CurrentContext == null && _channelId > 0)
                {
                    ServerLoggingTarget.CurrentContext = _channelId;
                }
            }
        }

        #region events
        public EventHandler OnConnectionEstablished { get; set; }
        public EventHandler OnError { get; set; }
        public EventHandler OnInit { get; set; }
        public InputHandler OnInput { get; set; }
        #endregion events

        public bool TimeoutCalibration { get; set; }

        public int TimeoutDeviationAmount { get; set; }

        public int TimeoutDeviationPercent { get; set; }

        public int TimeOutValue
        {
            get { return this._readTimeout; }
            set
            {
                // Values under 2000 ms are always ignored, and with calibration on, so is any
                // value below the current timeout. With calibration on and the timeout at 2000,
                // setting 5000 takes effect and a later 3000 is then ignored. Without calibration,
                // 1500 is ignored.
                if ((TimeoutCalibration && value < this._readTimeout) ||
                        value < MIN_TIMEOUT_VALUE) {
                    return;
                }
                // The HttpInterface timeout is updated together with the field so the getter
                // reports what requests actually use.
                this.httpInterface.Timeout = value;
                this._readTimeout = value;
            }
        }

        #endregion Public Properties
        #region Public Methods

        public string GetConnectionInfo()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            return string.Format("{0}://{1}:{2}", this.protocol, this._host, _port.ToString());
        }

        public void ioClose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            Dispose();
        }

        public void ioFlush()
        {
            // After a flush, ioRead returns null until the next write stores a response.
            _lastResponse = null;
        }

        // return last http response - ignores endOfData even though it should 
        // conceivable be the right thing to do given it would depend on endOfData not 
        // being null
        public string ioRead()
        {
            return _lastResponse;
        }

        /// <summary>
        /// The end-of-data marker is ignored because each HTTP response arrives whole.
        /// </summary>
        public string ioRead(string endOfData)
        {
            return ioRead();
        }

        public void ioWrite(string command)
        {
            // Writes with http are always synchronous
            ioWriteSync(command);
        }

        public string ioWriteSync(string cmd)
        {
            // The lock lets only one request run at a time, so the stored response comes from the
            // request that finished last.
            lock (_httpRequestLock)
            {
                _lastResponse = this.makeRequest(cmd);    
                return _lastResponse;
            }
        }

        public void RegisterFeedbackSplit(string splitStr)
        {
            // This channel cannot route feedback, so callers must not register splits on it.
            throw new NotSupportedException();
        }

        public List<string> EndOfDataMarkers
        {
            get { return this._endOfDataMarkers; }
        }
        #endregion Public Methods

        #endregion Implement ID3CodecIOInterface

        #region Private Fields
        private int _readTimeout = 2000;        // http timeout
        private int _retries = 1;               // number of retries maximum
        private int _port = 443;               // 80 for http, 443 for https

        private List<string> _endOfDataMarkers = new List<string>();
        private object _backgroundReaderLock = new object();
        private object _httpRequestLock = new object();
        #endregion Private Fields

        #region constructors
        public HttpRestChannel(
            string host,
            int port,
            string protocol,
            string username,
            string password)
        {
            this._host = host;
            this._port = port;
            // Any protocol other than "HTTP", in any case, falls back to https. The port is not
            // derived from the protocol.
            this.protocol = protocol.ToUpper() == "HTTP" ? "http" : "https";
            this._username = username;
            this._password = password;
            this.httpInterface = new HttpInterface()
            {
                Username = username,
                Password = password,
                Timeout = this._readTimeout
            };
        }
        #endregion constructors

        #region Helper Methods

        private string makeRequest(string command)
        {
            logger.Trace("makeRequest({0})", command);
            string response = "";

            // Splitting on single spaces turns "GET /status" into the verb "GET" and the path
            // "/status". Fewer than two parts throws, and a space inside the path splits it into
            // extra parts.
            string[] elements = command.Split(' ');

            if (elements.Length < 2) {
                throw new ArgumentOutOfRangeException();
            }

            string reqType = elements[0].ToUpper();

            if (reqType == METHOD_GET) {
                response = this.makeGetRequest(elements[1]);
            } else if (reqType == METHOD_POST) {
                // A third element would be passed as the POST body, but makePostRequest always
                // throws.
                response = this.makePostRequest(elements[1], elements.Length > 2 ? elements[2] : null);
            } else {
                throw new ArgumentException("HTTP verb " + elements[0] + " is not supported");
            }

            logger.Trace("makeRequest({0}) returning {1}", command, response);
            return response;
        }

        private string makeGetRequest(string request)
        {
            HttpStatusCode statusCode;
            string response = null;
            // The path is appended straight after the port, so it must begin with "/".
            string url = this.protocol + "://" + this._host + ":" + this._port + request;

            int i = 0;
            Exception preservedException = null;
            do
            {
                try
                {
                    response = this.httpInterface.Get(url, out statusCode);
                    if (statusCode == HttpStatusCode.OK) 
                    {
                        return response;
                    }
                }
                catch (Exception e)
                {
                    preservedException = e;
                }
            } while (++i <= this._retries);

            // If every attempt returned a status other than OK without throwing, a WebException is
            // raised. Otherwise the last exception caught in any attempt is rethrown.
            if (preservedException == null)
            {
                throw new WebException("HTTP GET " + url + " did not return OK");
            }

            throw preservedException;
        }
		
		private string makePostRequest(string request, string body)
        {
            throw new NotSupportedException();
        }
        #endregion Helper Methods

        #region IDisposable implementation
        public void Dispose()
        {
            // Disposing holds no resources and changes nothing, so ioClose leaves the channel
            // still usable.
            return;
        }
        #endregion IDisposable implementation
    }
}
