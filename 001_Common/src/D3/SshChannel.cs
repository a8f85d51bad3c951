/*
 * Runs an SSH shell session with a background thread that reads output continuously and passes it
 * to ProcessInput. In line mode, ProcessInput appends each line to a shared response buffer and
 * raises OnInput. Callers send commands with ioWrite or ioWriteSync and read replies with ioRead.
 * These poll the buffer until a line matching an end-of-data marker appears or the read timeout
 * passes, then take the buffer's text and clear it. The buffer is guarded by _backgroundReaderLock
 * because the reader thread and callers use it at the same time. ioClose sets the disposed flag,
 * disconnects and waits for the reader thread before dropping every event handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    internal class SshChannel : SshStream, ID3CodecIOInterface
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Protected so that a subclass can replace it; RegisterFeedbackSplit adds patterns to
        /// whichever router is current.
        /// </summary>
        protected FeedbackRouter fbRouter;
        
        private readonly byte[] _readBuffer;

        /// <summary>
        /// Volatile because ioClose sets it on the caller's thread while the reader thread and any
        /// wait in progress poll it.
        /// </summary>
        private volatile bool isDisposed;

        #region ID3CodecIOInterface members

        public event EventHandler OnError;
        public event InputHandler OnInput;
        public event EventHandler OnInit;
        public event EventHandler OnConnectionEstablished;

        private DataOutputMode _outputMode;

        public long ChannelId
        {
            get
            {
                return _channelId;
            }
            set
            {
                _channelId = value;
                // The logging context is set only when none exists yet and the id is positive. For
                // example, setting 7 with no context sets it to 7, and setting 9 afterwards leaves
                // it at 7.
                if (ServerLoggingTarget.CurrentContext == null && _channelId > 0)
                {
                    ServerLoggingTarget.CurrentContext = _channelId;
                }
            }
        }

        /// <summary>
        /// With calibration on, the timeout can only grow: at 5000 ms, setting 3000 is ignored and
        /// setting 7000 takes effect. With calibration off any value is stored, including 0, which
        /// makes marker waits unbounded.
        /// </summary>
        public int TimeOutValue {get{ return this.readTimeout;} set { if (_timeoutCalibration && value < readTimeout) return; readTimeout = value; } }
        public Boolean TimeoutCalibration { get { return _timeoutCalibration; } set { _timeoutCalibration = value; }}
        public int TimeoutDeviationAmount { get { return _timeoutDeviationAmount; } set { _timeoutDeviationAmount = value; } }
        public int TimeoutDeviationPercent { get { return _timeoutDeviationPercent; } set { _timeoutDeviationPercent = value; } }
        /// <summary>
        /// Percentage of marker waits that throw a simulated channel failure; 0 turns the
        /// simulation off.
        /// </summary>
        public int ChannelFailureRate { get { return _channelFailureRate; } set { _channelFailureRate = value; } }

        public DataOutputMode OutputMode
        {
            get
            {
                return _outputMode;
            }

            set
            {
                _outputMode = value;
            }
        }

        #endregion

        /// <summary>
        /// A marker that contains &amp;&amp; ends a wait only when each of its parts starts some
        /// line of the response, on any lines and in any order.
        /// </summary>
        private const string EndOfDataLogicalANDSeparator = "&&";

        private const int MIN_TIMEOUT_VALUE = 2000;

        /// <summary>
        /// Reads until an EndOfData string received
        /// </summary>
        /// <param name="eodMarkers">strings that signal end of the data</param>
        /// <remarks>Common end of data markers include the '>' and '*' response as well as 'ERR ...' and 'ERR_ ...'.</remarks>
        /// <returns>EOF</returns>
        protected bool WaitResponseEodMarker(List<string> eodMarkers)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("WaitResponseEodMarker"));

            // Without markers nothing is awaited, and the result only says whether the buffer
            // already holds text.
            if (eodMarkers == null)
            {
                return _backgroundResponse.Length > 0;
            }

            // The deadline is fixed before any simulated delay, so that delay counts against it.
            DateTime eotTime = DateTime.Now.AddMilliseconds(readTimeout);
            if (readTimeout == 0)
                eotTime = DateTime.MaxValue;

            // rand.Next(100) yields 0 to 99, so a rate of 25 throws on about one wait in four.
            if (_channelFailureRate != 0)
            {
                var rand = new Random();
                // in this case, pretend that the channel has failed. for simulation testing only.
                if (rand.Next(100) < _channelFailureRate)
                {
                    logger.Debug("SSH SIMULATED CHANNEL FAILURE. {0}", LogHelper.LogLine());
                    throw new Exception("channel failure");
                }
            }

            if (_timeoutDeviationAmount != 0)
            {
                // in this case, allow the channel to go beyond its timeout. use only for failure simulation.
                var rand = new Random();
                if (rand.Next(100) < _timeoutDeviationPercent)
                {
                    logger.Debug("SSH SIMULATED TIMEOUT DELAY: {0} channel, +{1} ms. {2}", channelDescription, _timeoutDeviationAmount, LogHelper.LogLine());
                    // Because the deadline is already set, a long delay can use it up. For
                    // example, a 2000 ms timeout with a 3000 ms delay leaves one buffer check, and
                    // the wait then ends with Read Timeout unless a marker is already there.
                    Thread.Sleep(_timeoutDeviationAmount);
                }
            }

            int size = -1;
            bool eod = false;
            do
            {
                string readerResult = GetResponse();
                // The whole buffer is rescanned from its start whenever its length changes,
                // including when a flush shrinks it.
                if (readerResult.Length != size)
                {
                    // if there are new chars...
                    size = readerResult.Length;
                    using (StringReader reader = new StringReader(readerResult))
                    {
                        // Markers without && are OR markers: any one of them starting a line ends
                        // the wait on its own.
                        var logicalANDMarkers = eodMarkers.Where(marker => marker.Contains(EndOfDataLogicalANDSeparator));

                        var orMarkers = eodMarkers.Except(logicalANDMarkers);

                        string readerLine = string.Empty;

                        var fullResponseInLines = new List<string>();

                        // transmitter response checking
                        while ((readerLine = reader.ReadLine()) != null && !eod)
                        {
                            // check the OR markers first
                            eod = orMarkers.Any(marker => readerLine.StartsWith(marker));
                            // Line collection stops after the first OR match, which leaves later
                            // lines out of the AND check; that check is skipped anyway once eod is
                            // true.
                            fullResponseInLines.Add(readerLine);
                        }

                        // then, if needed, check the AND marker...multiple end tokens across lines.
                        if (!eod)
                        {
                            foreach (var andMarker in logicalANDMarkers)
                            {
                                string[] markers = andMarker.Split(new string[] { EndOfDataLogicalANDSeparator }, StringSplitOptions.RemoveEmptyEntries);
                                // Example: markers "OK" and "ERR&&END" against the lines "ERR 3",
                                // "busy", "END". No line starts with OK, but ERR and END each
                                // start a line, so the AND marker ends the wait.
                                eod = markers.All(marker => fullResponseInLines.Any(line => line.StartsWith(marker)));
                                if (eod)
                                {
                                    break;
                                }
                            }
                        }
                    } // using
                }
                else
                {
                    // we've got no new characters from the connection.
                    // if we keep checking continually we're going to be 
                    // calling the CPU very frequently. this will caused significant consumption.
                    // let's slow things down a bit!
                    Thread.Sleep(100);
                }

                // exit out if we're refreshing/exiting/some such
                if (isDisposed || eod)
                {                    
                    // Disposal ends the wait early. If that happens before the deadline, the
                    // method returns false instead of throwing.
                    break;
                }

                // exit out if we exceed the maximum read timeout duration.
            } while (DateTime.Now.CompareTo(eotTime) < 0);

            // With an empty marker list nothing can match. The wait then ends here with Read
            // Timeout, or with false on disposal, or never if the timeout is 0 and the channel
            // stays open.
            if (!eod && DateTime.Now >= eotTime)
                throw new Exception("Read Timeout");

            return eod;
        }

        private string ReadUntil(List<string> expectedList)
        {
            logger.Trace("{0} started. ", LogHelper.LogMethod("ReadUntil"));

            // A false result comes either from an empty buffer with null markers or from disposal;
            // both give null instead of text.
            if (!WaitResponseEodMarker(expectedList))
            {
                return null;
            }

            // clear the backgroundResponse and write to string
            lock (_backgroundReaderLock)
            {
                // The snapshot and the reset happen under one lock, so text appended between the
                // marker check and this point is returned rather than lost.
                string returnStr = _backgroundResponse.ToString();
                _backgroundResponse = new StringBuilder();
                return returnStr;
            }
        }

        #region private members

        /// <summary>
        /// Text that log messages use to tell channels apart; it can be changed through
        /// ChannelDescription.
        /// </summary>
        private string channelDescription = "SSH";

        private readonly string _host;

        private readonly int _port;

        #endregion

        #region background reader routine

        private Thread _backgroundReaderThread;
        private int _threadName;
        /// <summary>
        /// Shared response buffer: AppendLine writes it, GetResponse reads it, ReadUntil takes it
        /// and ioFlush resets it, each under _backgroundReaderLock.
        /// </summary>
        private StringBuilder _backgroundResponse = new StringBuilder();

        // should be lower than delegate time otherwise internal op will timeout first
        private int readTimeout = 2000;

        private object _backgroundReaderLock = new Object();

        private bool _timeoutCalibration;

        private int _timeoutDeviationAmount;

        private int _timeoutDeviationPercent;

        private int _channelFailureRate;

        private long _channelId;

        public SshChannel(string host, int port, string username, string password, string parentDescription = null)
            : base(host, port, username, password)
        {
            logger.Trace("SshChannel starting...\nParameters: host: ({0}), port: ({1}), username: ({2}), password: (empty - {3})", host, port, username, (password == null));

            _port = port;
            _host = host;

            fbRouter = new FeedbackRouter();
            EndOfDataMarkers = new List<string>();
            _readBuffer = new byte[10240];
            
            // The channel id is seeded from the logging context when one is set.
            if(ServerLoggingTarget.CurrentContext != null)
            { 
                _channelId = Convert.ToInt32(ServerLoggingTarget.CurrentContext);
            }

            // The reader thread starts inside the constructor, so output can reach ProcessInput,
            // including a subclass override, before the constructor returns. A null
            // parentDescription gives a name such as "_SshChannel_5".
            _backgroundReaderThread = new Thread(BackgroundRead) { IsBackground = true, Name = parentDescription + "_SshChannel_" + ChannelId };
            _backgroundReaderThread.Start();
        }

        public SshChannel(string host, string username, string password)
            : this(host, 22, username, password)
        {

        }

        private void BackgroundRead()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("BackgroundRead"));
            _threadName = Thread.CurrentThread.ManagedThreadId;
            // The reader thread carries the channel id as its logging context.
            ServerLoggingTarget.CurrentContext = _channelId;
            bool triggered = false;
            
            try
            {
                while (!isDisposed)
                {
                    // An empty result means no output was waiting, and the 40 ms sleep keeps the
                    // loop from spinning.
                    string input = Read();
                    
                    if (input.Length > 0)
                    {
                        logger.Trace("SSH ({0}) BackgroundRead: {1}", channelDescription, input);

                        ProcessInput(input);
                    }
                    else
                    {
                        Thread.Sleep(40);
                    }
                } // while (!isDisposed)
            }
            catch (Exception e)
            {
                triggered = true;
                logger.Error(e, string.Format("{0} read thread terminated due to error.", channelDescription));
            }
            finally
            {
                // OnError is raised only for a read failure while the channel is still open.
                // Errors caused by ioClose disconnecting the session are logged but not reported,
                // because isDisposed is already set.
                if (OnError != null && !isDisposed)
                {
                    if (triggered)
                    {
                        OnError(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

        #region virtual members

        public virtual void ProcessInput(string input)
        {
            logger.Trace("{0} started. Parameters: input: ({1})", LogHelper.LogMethod("ProcessInput"), input);

            // In line mode each line is both buffered for ioRead and ioWriteSync and raised. In
            // any other mode the chunk is only raised, so this method puts nothing into the
            // response buffer and marker waits see none of it.
            if (_outputMode == DataOutputMode.Line)
            {
                using (var reader = new StringReader(input))
                {
                    string line;
                    // Lines are split per read chunk, so a line that arrives across two reads is
                    // buffered and raised as two lines.
                    while ((line = reader.ReadLine()) != null)
                    {
                        AppendLine(line);
                        if (OnInput != null)
                        {
                            OnInput(line);
                        }
                    }
                }
            }
            else
            {
                if (OnInput != null)
                {
                    OnInput(input);
                }
            }
        }

        /// <summary>
        /// Raises OnInput without touching the response buffer; SshCombinedChannel uses it for
        /// feedback lines that are not command replies.
        /// </summary>
        public void NotifyOnInput(string input)
        {
            logger.Trace("{0} started. Parameters: input: ({1})", LogHelper.LogMethod("NotifyOnInput"), input);

            if (OnInput != null)
            {
                OnInput(input);
            }
        }
        #endregion

        #region background reader responsibilities

        private string GetResponse()
        {
            lock (_backgroundReaderLock)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod("GetResponse"));
                // Returns a copy of the text so far; the marker loop compares its length between
                // calls to detect new output.
                return _backgroundResponse.ToString();
            }
        }

        public void AppendLine(string data)
        {
            lock (_backgroundReaderLock)
            {
                logger.Trace("{0} started. Parameters: data: ({1})", LogHelper.LogMethod("AppendLine"), data);
                // StringBuilder.AppendLine ends each line with Environment.NewLine, so
                // StringReader can split the buffer back into the same lines.
                _backgroundResponse.AppendLine(data);
            }
        }

        public void RegisterFeedbackSplit(string splitStr)
        {
            logger.Trace("{0} started. Parameters: splitStr: ({1})", LogHelper.LogMethod("RegisterFeedbackSplit"), splitStr);
            fbRouter.RegisterDataRouting(splitStr);
        }

        /// <summary>
        /// Starts empty and has no public setter, but callers can add to the returned list.
        /// ioWriteSync waits on these markers, so with none added every call ends in a timeout.
        /// </summary>
        public List<string> EndOfDataMarkers { get; private set; }

        #endregion

        #region user functions

        public string GetConnectionInfo()
        {
            logger.Trace("{0} started. Parameters: host: ({1}), port: ({2})", LogHelper.LogMethod("GetConnectionInfo"), _host, _port.ToString());
            // For example, host "codec1" and port 22 give "codec1:22".
            return String.Format("{0}:{1}", _host, _port.ToString());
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

        #region ID3CodecIOInterface members

        /// <summary>
        /// The interface exposes each event as a settable delegate property. Setting it replaces
        /// every current handler rather than adding one, and null removes them all.
        /// </summary>
        EventHandler ID3CodecIOInterface.OnError
        {
            get
            {
                return OnError;
            }

            set
            {
                OnError = value;
            }
        }

        EventHandler ID3CodecIOInterface.OnConnectionEstablished
        {
            get
            {
                return OnConnectionEstablished;
            }

            set
            {
                OnConnectionEstablished = value;
            }
        }

        EventHandler ID3CodecIOInterface.OnInit
        {
            get
            {
                return OnInit;
            }

            set
            {
                OnInit = value;
            }
        }

        InputHandler ID3CodecIOInterface.OnInput
        {
            get
            {
                return OnInput;
            }

            set
            {
                OnInput = value;
            }
        }

        public void ioWrite(string command)
        {
            logger.Trace("SshChannel ({0}) write: {1}", channelDescription, command);
            // Writes after close are dropped silently. Only IOException is caught and logged;
            // other exceptions from the stream reach the caller.
            if (isDisposed)
                return;
            
            try
            {
                Write(command);
            }
            catch (IOException ioe)
            {
                logger.Error(ioe, ioe.Message);
                return;
            }
        }

        public string ioRead()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("ioRead"));

            // With no marker there is no waiting: the call returns and clears whatever is
            // buffered, or returns null if the buffer is empty.
            return ReadUntil(null);
        }

        public string ioRead(string endOfData)
        {
            logger.Trace("{0} started. Parameters: endOfData: ({1})", LogHelper.LogMethod("ioRead"), endOfData);

            ArrayList _listEod = new ArrayList();
            _listEod.Add(endOfData);

            // The single marker may itself use && to require several line prefixes.
            return ReadUntil(new List<string>(){endOfData});
        }

        public string ioWriteSync(string cmd)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1})", LogHelper.LogMethod("ioWriteSync"), cmd);

            if (isDisposed)
            {
                return null;
            }

            // Flushing first drops stale output, so a marker line from an earlier reply can't end
            // this wait at once.
            ioFlush();
            ioWrite(cmd);

            // Null here means the wait ended by disposal before the deadline; a timeout throws out
            // of this method instead.
            string data = ReadUntil(EndOfDataMarkers);

            if (data == null)
            {
                logger.Error("({0}) No response received for command: {1}", ChannelDescription, cmd);
                return null;
            }

            string matchStr = "^ERROR";
            string[] matchCaptures;
            String line;

            // A reply matching ^ERROR is only logged at debug level and is still returned like any
            // other reply.
            if (RegexUtil.Match(data, matchStr, out matchCaptures, out line))
            {
                logger.Debug("({0}) Error response for command: {1} \nResponse: {2}", ChannelDescription, cmd, data);
            }

            // The reply is encoded as UTF-8 and read back through a StreamReader before it is
            // returned.
            byte[] byteArray = Encoding.UTF8.GetBytes(data.ToCharArray());

            MemoryStream stream = new MemoryStream(byteArray);
            StreamReader reader = new StreamReader(stream);
            string res = reader.ReadToEnd();

            return res;
        }

        public void ioFlush()
        {
            lock (_backgroundReaderLock)
            {
                logger.Trace("Flushing {0} channel...", channelDescription);
                // Everything the reader thread appended before this point is discarded, including
                // unread replies to earlier commands.
                _backgroundResponse = new StringBuilder();
            }
        }

        public void ioClose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("ioClose"));
            // Set first so that the reader loop stops, pending waits return, later writes are
            // skipped and errors from the disconnect are not raised as OnError.
            isDisposed = true;

            this.Disconnect();

            readTimeout = 200; // anticipate maximum possible read timeout
            // Polls up to 100 times at 200 ms intervals, so it waits at most about 20 seconds for
            // the reader thread to exit.
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(200);
                if (!_backgroundReaderThread.IsAlive)
                {
                    break;
                }
            }

            if (_backgroundReaderThread.IsAlive)
            {
                logger.Error("Aborting thread {0} ({1})", _threadName, _channelId);
                _backgroundReaderThread.Abort();
            }

            // Every event is detached here, so the channel holds no references to subscribers
            // after close.
            OnError = null;
            OnInit = null;
            OnConnectionEstablished = null;
            OnInput = null;
        }

        #endregion
    }

}
