using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sellano.Common;
using Newtonsoft.Json;

namespace Sellano.Codec.D3
{
    /// <summary>
    /// Represents a simulated codec channel that answers commands from a debug I/O file
    /// </summary>
    internal class DebugChannel : IDisposable, ID3CodecIOInterface
    {
        #region Constants
        const int MIN_TIMEOUT_VALUE = 2000;
        #endregion

        /// <summary>
        /// Logger used to log information
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

      
        #region events
        public event System.EventHandler OnError;
        public event InputHandler OnInput;
        public event System.EventHandler OnInit;
        public event System.EventHandler OnConnectionEstablished;
        #endregion

        #region Public Properties
        /// <summary>
        /// Sets the shared logging context only when none is set yet and the id is positive. An id
        /// of 0, or a context that already exists, leaves logging unchanged.
        /// </summary>
        public long ChannelId
        {
            get { return _channelId; }
            set
            {
                _channelId = value;
                if (ServerLoggingTarget.CurrentContext == null && _channelId > 0)
                {
                    ServerLoggingTarget.CurrentContext = _channelId;
                }
            }
        }

        /// <summary>
        /// Gets and sets the default read timeout for the channel when reading data.
        /// </summary>
        /// <value>
        /// The timeout value.
        /// </value>
        public int TimeOutValue
        {
            get
            {
                return this.readTimeout;
            }
            set
            {
                // With calibration on, the timeout can only be raised and a lower value is dropped
                // silently. Otherwise any value is taken, and 0 makes Expect wait without a
                // deadline.
                if (_timeoutCalibration && value < readTimeout)
                {
                    // This enables timeout calibration, which is only weakly supported.
                    return;
                }
                this.readTimeout = value;
            }
        }

        #region
        /// <summary>
        /// if true sets a floor value for the read timeout - adjusts the read timeout upward for channels that are by environment known to be slower than the  
        /// read timeout configured on the channel suggests; e.g., the Polycom SSH implementation seems generally to play
        /// very slow (1.8 seconds typically) and to vary in speed depending on OS release.
        /// </summary>
        /// <value>If true the read timeout will not be set if less then the current  read timeout of the channel object</value>
        public bool TimeoutCalibration
        {
            get
            {
                return this._timeoutCalibration;
            }
            set
            {
                this._timeoutCalibration = value;
            }
        }
        #endregion

        #region TimeoutDeviationAmount
        /// <summary>
        /// Amount in ms of a simulated delay that may be inserted before reading a response.
        /// </summary>
        /// <value>The timeout deviation amount.</value>
        public int TimeoutDeviationAmount
        {
            get { return _timeoutDeviationAmount; }
            set { _timeoutDeviationAmount = value; }
        }
        #endregion

        #region TimeoutDeviationPercent
        /// <summary>
        /// Percentage of reads in which the simulated delay is inserted.
        /// </summary>
        /// <value>The timeout deviation percent.</value>
        public int TimeoutDeviationPercent
        {
            get { return _timeoutDeviationPercent; }
            set { _timeoutDeviationPercent = value; }
        }
        #endregion

        #region ChannelFailureRate
        /// <summary>
        /// Percent chance, from 0 to 100, that an Expect call throws a simulated channel failure. 0
        /// turns it off and 100 fails every call.
        /// </summary>
        public int ChannelFailureRate
        {
            get { return _channelFailureRate; }
            set { _channelFailureRate = value; }
        }
        #endregion

        #endregion 

        #region Private Fields
        private int _threadID;
        private bool _timeoutCalibration;
        private int _timeoutDeviationAmount;
        private int _timeoutDeviationPercent;
        private int _channelFailureRate;
        internal FeedbackRouter fbRouter;
        private long _channelId;
        private StringBuilder _response = new StringBuilder();
        #endregion

        // channel fields
        private string channelDescription = "DEBUG";
        private int readTimeout = 2000;

        /// <summary>
        /// Read fills this buffer and the background thread decodes it. 0x2800 is 10240 bytes, so
        /// longer responses arrive over several passes.
        /// </summary>
        private readonly byte[] _readBuffer;
        private volatile bool isDisposed;
        private DataOutputMode _outputMode;
        private readonly string _host;
        private readonly int _port;

        private Thread _backgroundThread;

        // debug info
        private string debugResponse = "";
        /// <summary>
        /// Maps an exact command string to the text returned for it. Each load replaces the whole
        /// map.
        /// </summary>
        Dictionary<string, string> commandMap;
        string DEFAULT_DEBUG_IO_FILE = "debugio.json";

        /// <summary>
        /// Every DebugChannel shares this field. Pointing it at another file makes each running
        /// background thread reload its command map on its next pass, and each new instance resets
        /// it to the default file.
        /// </summary>
        public static string masterDebugIOFile; // static member to allow simulated system state change in-session 

        public string currentDebugIOFile;
        
        #region ctor
        public DebugChannel(
            string host, 
            int port, 
            string username, 
            string password)
        {
            logger.Trace("DebugChannel starting...");

            _port = port;
            _host = host;
            fbRouter = new FeedbackRouter();
            this.EndOfDataMarkers = new List<string>();
            _readBuffer = new byte[0x2800];
            // Takes the id from an existing logging context. Convert.ToInt32 throws if that value
            // does not fit in an int.
            if (ServerLoggingTarget.CurrentContext != null)
            {
                _channelId = Convert.ToInt32(ServerLoggingTarget.CurrentContext);
            }
            
            masterDebugIOFile = DEFAULT_DEBUG_IO_FILE;
            currentDebugIOFile = DEFAULT_DEBUG_IO_FILE;

            // Read the debug i/o file:
            LoadDebugIO(currentDebugIOFile);

            // The thread name uses ChannelId as known at construction, which is 0 unless a logging
            // context supplied it.
            _backgroundThread = new Thread(BackgroundRead)
            {
                IsBackground = true,
                Name = "DebugChannel_" + ChannelId
            };
            _backgroundThread.Start();
        }

        /// <summary>
        /// Port 22 is only reported by GetConnectionInfo; this channel opens no connection.
        /// </summary>
        public DebugChannel(
            string host, 
            string username, 
            string password)
            : this(host, 22, username, password)
        { }
		#endregion

        #region Property/Method Bindings
        public DataOutputMode OutputMode 
        { 
            get { return _outputMode; } 
            set { _outputMode = value; }
        }
        #endregion 

        #region  Public Methods

        #region Expect

        /// <summary>
        ///
        /// Waits until one of the expected tokens appears in the current response.
        /// Returns true if match found, else false. Can throw exceptions.
        /// 
        /// </summary>
        /// <param name="expectedList">
        /// A <see cref="List<string>"/>, The tokens to parse in the returned response.
        /// (pass in null to just dump anything that's on the pipe at the moment.)
        /// </param>
        /// <returns>
        /// A <see cref="System.Boolean"/>, true if at least one of the tokens was found, else returns false.
        /// </returns>
        protected bool Expect(List<string> expectedList)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            // if no expected list passed, process whatever is there, returning true if not empty
            if (expectedList == null)
            {
                // There is no waiting in this case: the result reflects only what the background
                // thread has already appended.
                return _response.Length > 0;
            }
            DateTime maxReadUntil = DateTime.Now.AddMilliseconds(readTimeout);
            // A timeout of 0 means no deadline, and the loop then ends only on a match.
            if (readTimeout == 0)
            {
                maxReadUntil = DateTime.MaxValue;
            }

            // r.Next(0, 100) yields 0 to 99, so a rate of 25 fails about one call in four.
            if (_channelFailureRate != 0)
            {
                var r = new Random();
                if (r.Next(0, 100) < _channelFailureRate)
                {
                    logger.Debug("SIMULATED CHANNEL FAILURE. {0}", LogHelper.LogLine());
                    throw new Exception("channel failure");
                }
            }
            // The amount turns the delay on and the percent decides how often it applies. The
            // deadline is already fixed at this point, so the delay uses up part of readTimeout:
            // with 2000 ms and a 1500 ms delay, 500 ms remain for the match.
            if (_timeoutDeviationAmount != 0)
            {
                var timeoutDev = new Random();
                if (timeoutDev.Next(0, 100) < _timeoutDeviationPercent)
                {
                    logger.Debug("SIMULATED TIMEOUT DELAY: {0} channel, +{1} ms. {2}", channelDescription, _timeoutDeviationAmount, LogHelper.LogLine());
                    Thread.Sleep(_timeoutDeviationAmount);
                }
            }

            // Starting at -1 makes the first pass scan the text even when it is empty. After that,
            // a pass whose length equals the last scanned length sleeps instead of rescanning.
            int prevMsgLength = -1;
            bool found = false;
            string input;
            DateTime now;
            do
            {
                input = GetResponse();

                if (input.Length == prevMsgLength)
                {
                    // sleep a little bit to potentially enable 'download'/'rendering' of multi-packet pkts before computing lengths, etc.
                    Thread.Sleep(100);
                }
                else
                {
                    // IndexOf(string) compares with the current culture and is case-sensitive, and
                    // the first token found ends the search. An empty list never matches, so the
                    // call can only end in the Read Timeout exception.
                    foreach (string expected in expectedList)
                    {
                        found = input.IndexOf(expected) >= 0;

                        if (found)
                        {
                            //read a little bit more after the match - dmtf script may be parsing variables after first match encountered.
                            Thread.Sleep(20);
                            break;
                        }
                        else
                        {
                            prevMsgLength = input.Length;
                        }
                    }
                }

                if (found)
                {
                    break;
                }

                now = DateTime.Now;
            } while (now.CompareTo(maxReadUntil) < 0);

            // A non-null list therefore returns true or throws; it never returns false.
            if (!found && DateTime.Now >= maxReadUntil)
            {
                throw new Exception("Read Timeout");
            }

            return found;
        }


        /// <summary>
        ///
        /// Scrapes system state until provided tokens are encountered. Returns null if match not found. Can throw exceptions.
        /// 
        /// </summary>
        /// <remarks>
        /// Implementations should reset the channel read buffer after the read.
        /// </remarks>
        /// <param name="expectedList"><see cref="List&lt;string&gt;"/>, The tokens to parse in the returned response.
        /// (pass in null to just dump anything that's on the pipe at the moment.)></param>
        /// <returns>The response read, or null if none of the tokens was found</returns>

        private string ReadUntil(List<string> expectedList)
        {
            logger.Trace("{0} started. ", LogHelper.LogMethod());

            if (!Expect(expectedList))
            {
                return null;
            }

            string result;
            // Taking the text and replacing the buffer under one lock keeps AppendData from adding
            // a line that would be lost between the two steps.
            lock (this)
            {
                string response = _response.ToString();

                result = response;

                _response = new StringBuilder();
            }

            return result;
        }
        #endregion

        #region BackgroundRead
        /// <summary>
        /// Run as separate thread. The thread pulls the simulated responses
        /// and appends them to the current response.
        /// </summary>
        private void BackgroundRead()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            // Recorded so Dispose can name the thread in its log if it has to abort it.
            _threadID = Thread.CurrentThread.ManagedThreadId;
            ServerLoggingTarget.CurrentContext = _channelId;

            bool isException = false;
            try
            {
                int n = 0;
                while (!isDisposed)
                {
                    // see if another XML fb file has been loaded into master debugIO file 
                    if (currentDebugIOFile != masterDebugIOFile)
                    {
                        // If the load fails, the map becomes empty. The name is still recorded, so
                        // the load is not retried until the master name changes again.
                        LoadDebugIO(masterDebugIOFile);
                        currentDebugIOFile = masterDebugIOFile;
                    }

                    n = Read(_readBuffer);

                    if (n > 0)
                    {
                        string input = Encoding.Default.GetString(_readBuffer, 0, n);

                        if (!string.IsNullOrEmpty(input))
                        {
                            logger.Trace("SSH ({0}) BackgroundRead: {1}", channelDescription, input);
                            ProcessInput(input);
                        }
                    }
                    else
                    {
                        // Nothing to read - say a line feed's worth:
                        Thread.Sleep(40);
                    }
                }
            }
            catch (Exception e)
            {
                isException = true;
                logger.Error(e, string.Format("{0} read thread terminated due to error.", channelDescription));
            }
            finally
            {
                // OnError is raised only when the loop ended by an exception on a channel not yet
                // disposed. After that the thread has ended and no more input arrives.
                if (this.OnError != null)
                {
                    if (!isDisposed && isException == true)
                    {
                        OnError(this, EventArgs.Empty);
                    }
                }
            }
        }
        #endregion

        public virtual void ProcessInput(string input)
        {
            logger.Trace("{0} started. Parameters: input: ({1})", LogHelper.LogMethod(), input);

            // Only line mode stores input; in any other mode the text is dropped.
            if (OutputMode == DataOutputMode.Line)
            {
                string line = "";
                StringReader readr = new StringReader(input);
                while ((line = readr.ReadLine()) != null)
                {
                    AppendData(line);
                }
                return;
            }
        }

        public void NotifyOnInput(string input)
        {
            logger.Trace("{0} started. Parameters: input: ({1})", LogHelper.LogMethod(), input);
        }

        

        /// <summary>
        ///
        /// Gets the current response from the server
        /// 
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/>
        /// </returns>
        private string GetResponse()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            lock (this)
            {
                return _response.ToString();
            }
        }

        /// <summary>
        ///
        /// Attaches a string to the current response
        /// 
        /// </summary>
        /// <param name="data">
        /// A <see cref="System.String"/>, data to be sent over the pipe to the client
        /// </param>
        public void AppendData(string data)
        {
            logger.Trace("{0} started. Parameters: data: ({1})", LogHelper.LogMethod(), data);
            lock (this)
            {
                // AppendLine adds Environment.NewLine, so every stored line, the last included,
                // ends with a terminator.
                _response.AppendLine(data);
            }
        }
        #endregion

        #region Helper Methods

        public void Dispose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Don't allow background reader on closes channel to resubmit this event to us:
            isDisposed = true;
            // Applies to Expect calls started from now on; one already waiting keeps its own
            // deadline.
            readTimeout = 200;
            // Spin a little bit to look for thread dying:
            for (int i = 0; i < 100; ++i)
            {
                // Waits at most 100 × 200 ms = 20 s for the reader loop to see isDisposed and end.
                Thread.Sleep(200);
                if (!_backgroundThread.IsAlive)
                {
                    break;
                }
            }
            if (_backgroundThread.IsAlive)
            {
                // Kill it because the server will not work if its
                // background thread still waits:
                logger.Error(
                    "Aborting thread {0} ({1})",
                     _threadID,
                     _channelId);
                _backgroundThread.Abort();
            }
            // Handlers are cleared only after the thread has stopped or been aborted. Its finally
            // block still sees them but skips OnError because isDisposed is set.
            OnError = null;
            OnInit = null;
            OnConnectionEstablished = null;
            OnInput = null;
        }

        public void RegisterFeedbackSplit(string splitStr)
        {
            logger.Trace("{0} started. Parameters: splitStr: ({1})", LogHelper.LogMethod(), splitStr);
            fbRouter.RegisterDataRouting(splitStr);
        }

        #endregion

        #region DEBUG methods


        private void LoadDebugIO(string debugFile)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            try
            {
                logger.Debug("Loading Debug IO: {0}. {1}", debugFile, LogHelper.LogLine());

                // A relative name resolves against the process's current directory. The file must
                // hold one JSON object with string keys and string values.
                using (TextReader tr = File.OpenText(debugFile))
                {
                    String content = tr.ReadToEnd();
                    commandMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error processing command map.");
                // Any read or parse error leaves an empty map, so no command will find a response.
                commandMap = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Hands out the pending response in chunks of at most the buffer size and keeps the rest.
        /// Returns 0 when nothing is pending.
        /// </summary>
        private int Read(byte[] readBuffer)
        {
            if (string.IsNullOrEmpty(debugResponse)) return 0;

            logger.Trace("Read: {0}", debugResponse);
            Encoding encode = Encoding.UTF8;
            Byte[] bytes = encode.GetBytes(debugResponse.ToCharArray());

            // what does not fit into the read buffer is left for the next read
            int byteCount = Math.Min(bytes.Length, readBuffer.Length);
            System.Buffer.BlockCopy(bytes, 0, readBuffer, 0, byteCount);

            // Example: a 12000-byte response with the 10240-byte buffer returns 10240 bytes now
            // and leaves 1760 for the next call.
            debugResponse = encode.GetString(bytes, byteCount, bytes.Length - byteCount);
            return byteCount;
        }

        private void Write(string command)
        {
            logger.Trace("write: {0}", command);

            // Keys are compared exactly and case-sensitively. A command with no key clears the
            // pending response, including any part not yet read. With an empty map the loop does
            // not run, and the pending response stays as it was.
            foreach(var entry in commandMap)
            {
                if (entry.Key == command)
                {
                    debugResponse = entry.Value;
                    break;
                }

                debugResponse = "";
            }            
            // Every write blocks the caller for 500 ms.
            Thread.Sleep(500);
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Starts empty. ioWriteSync waits for any of these markers, so with none added it ends in
        /// the Read Timeout exception.
        /// </summary>
        public List<string> EndOfDataMarkers { get; private set; }

        #endregion

        // for debug log - return connection info:
        public string GetConnectionInfo()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            return string.Format("{0}:{1}", _host, _port.ToString());
        }

        #region Non-Expect API

        public string ChannelDescription
        {
            get { return this.channelDescription; }
            set { this.channelDescription = value; }
        }

        #endregion
        /// <summary>
        /// The interface exposes the events as properties; setting one replaces all handlers
        /// already attached.
        /// </summary>
        System.EventHandler ID3CodecIOInterface.OnError
        {
            get
            {
                return this.OnError;
            }
            set
            {
                this.OnError = value;
            }
        }
        System.EventHandler ID3CodecIOInterface.OnConnectionEstablished
        {
            get
            {
                return this.OnConnectionEstablished;
            }
            set
            {
                this.OnConnectionEstablished = value;
            }
        }
        System.EventHandler ID3CodecIOInterface.OnInit
        {
            get
            {
                return this.OnInit;
            }
            set
            {
                this.OnInit = value;
            }
        }
        InputHandler ID3CodecIOInterface.OnInput
        {
            get
            {
                return this.OnInput;
            }
            set
            {
                this.OnInput = value;
            }
        }


        #region ID3CodecIOInterface implementation

        public void ioWrite(string command)
        {
            logger.Trace("DebugChannel ({0}) write: {1}", channelDescription, command);

            // After disposal, writes are dropped without error.
            if (this.isDisposed) return;

            // Only IOException is caught; any other exception from Write reaches the caller.
            try
            {
                Write(command);
            }
            catch (IOException e)
            {
                // don't expect any for shell channel
                logger.Error(e, e.Message);
            }
        }

        public string ioRead()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Returns the buffered text at once and clears it, or null when nothing is buffered.
            return ReadUntil(null);
        }

        public string ioRead(string endOfData)
        {
            logger.Trace("{0} started. Parameters: endOfData: ({1})", LogHelper.LogMethod(), endOfData);
            // Waits until endOfData appears, then returns and clears everything buffered.
            return ReadUntil(new List<string> { endOfData });
        }

        public string ioWriteSync(string cmd)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1})", LogHelper.LogMethod(), cmd);

            if (this.isDisposed) return null;

            ioWrite(cmd);

            string response = ReadUntil(EndOfDataMarkers);

            if (response == null)
            {
                logger.Error("({0}) No response received for command: {1}", ChannelDescription, cmd);
                return null;
            }

            string msgRegEx = @"^ERROR";
            string[] msgFlds;
            string msgStr;

            // Handle the error case here
            if (RegexUtil.Match(response, msgRegEx, out msgFlds, out msgStr))
            {
                // An ERROR response is only logged; it is still returned to the caller.
                logger.Debug("({0}) Error response for command: {1} \nResponse: {2}", ChannelDescription, cmd, response);
            }

            // The ASCII round trip turns every non-ASCII character into '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(response.ToCharArray());
            MemoryStream ms = new MemoryStream(bytes);
            StreamReader sr = new StreamReader(ms);

            return sr.ReadToEnd();
        }

        public void ioFlush()
        {
            // Clears only text already buffered. Bytes still pending in debugResponse arrive on
            // the reader's next pass.
            lock (this)
            {
                logger.Trace("Flushing {0} channel...", channelDescription);
                _response = new StringBuilder();
            }
        }

        public void ioClose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            Dispose();
        }

        #endregion ID3CodecIOInterface implementation
    }
}
