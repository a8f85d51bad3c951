/*
 * Polls a codec over a feedback IO channel on a background thread and passes changed responses to
 * the definition's qualifiers. The constructor reads the ping command, poll commands, interval and
 * filters from the parent context's local variables and registers each poll command as a listener
 * key. Init opens the channel, runs the definition's feedback init messages with per-message
 * retries, and starts the worker thread the first time. The thread then calls Poll every interval:
 * each key is sent through ioWriteSync, filter matches are stripped, and only changed values reach
 * ProcessData. Send re-runs Init when _good is false and drives the connected and lost
 * notifications, which switch the interval between the connected and disconnected rates. Poll and
 * ExecCommand lock on this instance, so commands and poll cycles never interleave on the shared
 * feedback context.
 */
namespace Sellano.Codec.D3
{
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Sellano.Common;

    internal class D3PollingFeedbackChannel : D3FeedbackInterfaceBase, IDisposable
    {
        private Thread _workerThread;
        private int _interval;
        /// <summary>
        /// The connected rate applies unless FeedbackPollingInterval overrides
        /// CONNECTED_POLLING_INTERVAL. DISCONNECTED_POLLING_INTERVAL applies from Start and after
        /// every network error.
        /// </summary>
        private const int DEFAULT_CONNECTED_POLLING_INTERVAL = 2000; //ms
        private int CONNECTED_POLLING_INTERVAL = DEFAULT_CONNECTED_POLLING_INTERVAL;
        private readonly int DISCONNECTED_POLLING_INTERVAL = 5000; //ms
        private bool bPaused = false;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        // last exec time
        private DateTime _lastPingTime = DateTime.Now;

        /// <summary>
        /// These counters reset when a connection is confirmed. Once NetworkErrorCount exceeds
        /// D3CodecDriver.NETWORK_ERROR_LIMIT, Send raises OnNetworkError.
        /// </summary>
        public int NetworkErrorCount = 0;
        public int ConnectionCount = 0;
        public int ReadTimeoutCount = 0;
        /// <summary>
        /// Set true at the start of Init and false on any Send failure or network error. While it
        /// is false, Send and ExecCommand run Init before talking to the codec.
        /// </summary>
        private bool _good;
        /// <summary>
        /// Marked volatile because Dispose sets it on one thread while ThreadFunc reads it in its
        /// loop on another.
        /// </summary>
        private volatile bool exitThread;
        private string _threadName;

        private readonly XstCodec _codecDef;
        private readonly StateChangeChecker _checker = new StateChangeChecker();

        private Context _feedbackContext;
        private CodecInfo _codecInfo;

        public string _pingCommand = "";
        public override string PingCommand
        {
            get
            {
                return _pingCommand;
            }
            set
            {
                _pingCommand = value;
            }
        }

        public string _forceFeedbackCommand = "";
        public override string ForceFeedbackCommand
        {
            get
            {
                return _forceFeedbackCommand;
            }
            set
            {
                _forceFeedbackCommand = value;
            }
        }


        private List<string> _feedbackFilterList = new List<string>();
        private D3CodecNotificationInterface _notificationInterface = null;
        /// <summary>
        /// Starts an hour in the past, so the first Init is never refused by the two-second
        /// throttle.
        /// </summary>
        private DateTime _lastAttempt = DateTime.Now.AddHours(-1);
        private DateTime _lastActivityTime = DateTime.Now;
        private List<string> _endOfData = new List<string>();

        public override D3CodecNotificationInterface Notification
        {
            get
            {
                return _notificationInterface;
            }
            set
            {
                _notificationInterface = value;
                // Also copied into the feedback context, which is the context that message and
                // qualifier execution receive.
                _feedbackContext.notificationInterface = _notificationInterface;
            }
        }

        public D3PollingFeedbackChannel(Context ctx, XstCodec codecDef, CodecInfo codecInfo, D3IOChannel ioChannel, List<string> endOfDataList)
        {
            logger.Trace("D3PollingFeedbackChannel starting...");
            this._codecDef = codecDef;
            this._codecInfo = codecInfo;
            _endOfData = endOfDataList;

            // The ping text is the send string of the first message of the definition's Ping
            // command, when that command exists; otherwise PingCommand stays empty.
            XstCommand p = this._codecDef.FindCommand("Ping");
            if (p != null)
            {
                if (p.Message != null)
                {
                    if (p.Message[0] != null)
                    {
                        PingCommand = p.Message[0].send;
                    }
                }
            }

            // The feedback context is a child of the caller's context named FeedbackPolling. It
            // holds the IO channel used by every send and script run in this class.
            _feedbackContext = ctx.CreateChild();
            _feedbackContext.ctxDescription = "FeedbackPolling";
            _feedbackContext._ioChannel = ioChannel;

            var feedbackPollList = new List<string>();
            // FeedbackPollingCommand is a semicolon-separated list, so "status; volume" registers
            // the two keys "status" and "volume". Empty items are skipped, and a value that is not
            // a string is logged and ignored.
            if (ctx.LocalVariables.ContainsKey("FeedbackPollingCommand"))
            {
                try
                {
                    string _feedbackPolling = (string)ctx.LocalVariables["FeedbackPollingCommand"];
                    string[] items = _feedbackPolling.Split(new char[] { ';' });
                    foreach (string item in items)
                    {
                        if (!string.IsNullOrEmpty(item))
                            feedbackPollList.Add(item.Trim());
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error parsing FeedbackPollingCommand.");
                }
            }

            if (ctx.LocalVariables.ContainsKey("FeedbackPollingInterval"))
            {
                try
                {
                    string customInterval = (string)ctx.LocalVariables["FeedbackPollingInterval"];
                    // A value that Convert.ToInt32 cannot parse, such as "2s", throws, is logged,
                    // and leaves the 2000 ms default in place.
                    CONNECTED_POLLING_INTERVAL = Convert.ToInt32(customInterval);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error parsing FeedbackPollingInterval.");
                }
            }


            foreach (string fbPath in feedbackPollList)
            {
                // Each poll command becomes a ListenerMap key. Poll sends the key text itself as
                // the command, and FeedbackStatusListener only logs.
                Register(fbPath, FeedbackStatusListener);
            }

            if (ctx.LocalVariables.ContainsKey("FeedbackPollingFilter"))
            {
                try
                {
                    // FeedbackPollingFilter holds semicolon-separated regular expressions, and
                    // FilterData removes their matches from every poll response before change
                    // detection.
                    string feedBackFilter = (string)ctx.LocalVariables["FeedbackPollingFilter"];
                    string[] items = feedBackFilter.Split(new char[] { ';' });
                    foreach (string item in items)
                    {
                        if (!string.IsNullOrEmpty(item))
                            _feedbackFilterList.Add(item.Trim());
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error parsing FeedbackPollingFilter.");
                }
            }

            NetworkErrorCount = 0;
            ConnectionCount = 0;
        }

        public override void Init()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Refuses any attempt within two seconds of the previous one. An Init at 10.0 s after
            // one at 9.0 s throws "Unable to connect", which Send counts as a single network
            // error.
            DateTime attemptControlTime = _lastAttempt.AddSeconds(2);
            if (attemptControlTime.CompareTo(System.DateTime.Now) > 0)
            {
                throw new Exception("Unable to connect");
            }
            logger.Debug("Initializing feedback channel ({0}), timeout count:{1}, error count:{2}. {3}", 
                _codecInfo.EndpointId,
                ReadTimeoutCount,
                NetworkErrorCount,
                LogHelper.LogLine()
                );
            _lastAttempt = DateTime.Now;
            _good = true;

            if (_feedbackContext._ioChannel != null)
            {
                UnregisterIoInterface();
            }

            // InitChannel builds a new inner channel, so RegisterIoInterface must follow it to
            // attach the event handlers and end-of-data markers to that new channel.
            _feedbackContext._ioChannel.InitChannel(_feedbackContext.ctxDescription);
            RegisterIoInterface(_feedbackContext._ioChannel);

            // run init script from definition file
            var i = 0;
            var retryCount = 0;
            var exit = false;
            Exception ExceptionSeen = new Exception("None");
            // Runs the definition's init messages in order. A message whose condition is false is
            // skipped and counts as done. A failing message is retried until retryCount exceeds
            // its retry value, so retry = 2 allows three attempts before the loop stops and Init
            // throws with the last exception's message.
            while (i < _codecDef.FeedbackChannel.Init.Length)
            {
                try
                {
                    XstMessage currentMsg = _codecDef.FeedbackChannel.Init[i];
                    if (retryCount > currentMsg.retry)
                    {
                        // reached retry limit
                        exit = true;
                        break;
                    }

                    if (currentMsg.EvaluateCondition(_feedbackContext) == true)
                    {
                        currentMsg.Execute(_feedbackContext, false);
                    }

                    retryCount = 0;
                    i++;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, ex.Message);
                    retryCount++;
                    ExceptionSeen = ex;
                }
            }

            if (exit)
            {
                // The thrown text contains "channel init failed", which Send recognizes and uses
                // to push NetworkErrorCount straight to the limit.
                throw new Exception(String.Format("Feedback channel init failed: {0}", (ExceptionSeen.Message)));
            }

            Thread.Sleep(200);

            // Clears whatever the init script left behind, then turns on timeout calibration. From
            // then on, D3IOChannel accepts only increases to the timeout.
            _feedbackContext._ioChannel.ioFlush();
            _feedbackContext._ioChannel.TimeoutCalibration = true;

            // Only the first Init that reaches this point starts the worker thread; later re-inits
            // reuse it.
            if (this._workerThread == null)
            {
                this.Start();
            }
        }

        /// <summary>
        /// Attached to the channel's OnInit event, so the channel can trigger a full re-init of
        /// this feedback channel.
        /// </summary>
        private void OnInit(object sender, EventArgs args)
        {
            logger.Trace("D3FeedbackChannel: OnInit");
            this.Init();
        }


        public override void RegisterIoInterface(D3IOChannel io)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: driverDefinition: (empty - {1})", LogHelper.LogMethod(),
                (io == null)
                );
            _feedbackContext._ioChannel = io;
            _feedbackContext._ioChannel.ChannelDescription = "Feedback Polling";

            // The += goes through D3IOChannel's getter and setter, so each handler lands on the
            // inner channel that exists at this moment.
            _feedbackContext._ioChannel.OnError += this.OnNetworkError;
            _feedbackContext._ioChannel.OnInit += this.OnInit;
            _feedbackContext._ioChannel.OnConnectionEstablished += this.OnConnectionEstablished;
            // Tags the channel with the endpoint id; Start also uses this id in the thread name.
            _feedbackContext._ioChannel.ChannelId = _codecInfo.EndpointId;
            // Only markers not already present are added. With ["OK"] on the channel and
            // ["OK","ERROR"] here, only "ERROR" is added, so repeated registration does not pile
            // up duplicates.
            _feedbackContext._ioChannel.EndOfDataMarkers.AddRange(_endOfData.FindAll(m => !_feedbackContext._ioChannel.EndOfDataMarkers.Contains(m)));
        }

        public override void UnregisterIoInterface()
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            // Detaches and closes only when an inner channel exists, so this does nothing before
            // the first InitChannel.
            if (_feedbackContext._ioChannel.HasChannelIoInterface == true)
            {
                _feedbackContext._ioChannel.OnError -= this.OnNetworkError;
                _feedbackContext._ioChannel.OnInit -= this.OnInit;
                _feedbackContext._ioChannel.OnConnectionEstablished -= this.OnConnectionEstablished;
                _feedbackContext._ioChannel.ioClose();
            }
        }

        public override void ForceFeedback()
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            // Resets the change checker's stored state for every path; FilterData compares each
            // response against that state.
            _checker.ClearState();
        }

        public override void Pause()
        {
            logger.Trace("D3PollingFeedback paused...");
            // Pausing only stops ThreadFunc from calling FeedbackPoll. The thread keeps sleeping,
            // and ExecCommand still works.
            bPaused = true;
        }

        public override void Resume()
        {
            logger.Trace("D3PollingFeedback resumed.");
            bPaused = false;
        }

        protected override void ForceFeedbackByPath(string path)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: path: ({1})", LogHelper.LogMethod(),
                path
                );
            // Same as ForceFeedback, but limited to the state of one poll path.
            _checker.ClearState(path);
        }

        private void Poll()
        {
            // Locks on this, the same lock ExecCommand takes, so a full poll cycle and a command
            // never use the feedback context at the same time.
            lock (this)
            {
                logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
                foreach (KeyValuePair<string, FeedbackListener> kvp in ListenerMap)
                {
                    // Send returns null on a timeout or failure. FilterData then returns null, and
                    // the listener is not called.
                    var result = (string)this.Send(kvp.Key);
                    var filteredResult = (string)this.FilterData(kvp.Key, result);
                    if (filteredResult != null)
                    {
                        this.ProcessData(filteredResult);
                        kvp.Value(filteredResult);
                    }
                }
            }
        }

        public void Start()
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            // Polling starts at the slower disconnected rate; OnConnectionEstablished switches it
            // to the connected interval.
            _interval = DISCONNECTED_POLLING_INTERVAL;
            logger.Trace("Start polling every {0} milliseconds", _interval);

            // Start thread
            _workerThread = new Thread(new ThreadStart(ThreadFunc));
            _workerThread.Priority = ThreadPriority.BelowNormal;
            _workerThread.IsBackground = true;
            _workerThread.Name = "D3PollingFeedbackChannel_" + _feedbackContext._ioChannel.ChannelId;
            _workerThread.Start();
        }

        private void ThreadFunc()
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            _threadName = Thread.CurrentThread.Name;

            if (_feedbackContext._ioChannel != null)
                ServerLoggingTarget.CurrentContext = _feedbackContext._ioChannel.ChannelId;

            // The loop also ends once _workerThread no longer refers to this thread. That happens
            // when Dispose sets it to null or Start creates another thread.
            while (! exitThread && Thread.CurrentThread == _workerThread)
            {
                try
                {
                    // The thread sleeps before each poll, so the first poll runs 5000 ms after
                    // Start.
                    Thread.Sleep(_interval);

                    if (!bPaused && !exitThread)
                        FeedbackPoll();

                }
                catch (System.Exception ex)
                {
                    logger.Error(ex, ex.Message + "Feedback Polling exception: {0}.");
                    // After an exception the loop waits one extra interval before its next sleep,
                    // so a failed cycle is followed by about twice the normal delay.
                    Thread.Sleep(_interval);
                }
            }
            logger.Debug("Polling thread terminated. {0}", LogHelper.LogLine() );
        }

        private void FeedbackPoll()
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            // Skips the cycle if less than _interval has passed since the last completed cycle.
            // The division converts milliseconds to seconds, so 2000 becomes 2.0.
            if (_lastPingTime.AddSeconds(_interval / 1000.0).CompareTo(DateTime.Now) > 0)
            {
                return;
            }

            // With no poll keys nothing is sent, but _lastPingTime still advances.
            if (ListenerMap.Count != 0)
            {
                this.Poll();
            }

            _lastPingTime = System.DateTime.Now;
        }

        public override void Ping()
        {
            // noop
        }

        /// <summary>
        /// Performs the same change detection as FilterData, but without filters or the empty-input
        /// check.
        /// </summary>
        protected object Filter(string key, object result)
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            var changedResult = _checker.FindChange(key, result);
            if (changedResult != null)
            {
                logger.Trace("Found change for " + key);
            }
            else
            {
                logger.Trace("Ignore change for " + key);
            }

            return changedResult;
        }

        private object Send(string msg)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: msq: ({1})", LogHelper.LogMethod(),
                msg
                );
            // save for fake connect check
            var previousGood = _good;
            try
            {
                // A channel marked bad is re-initialized first; if Init throws, the catch below
                // counts that as an error.
                if (!_good)
                {
                    Init();
                }

                var result = _feedbackContext._ioChannel.ioWriteSync(msg);
                // A null reply counts as a timeout only in the log; it does not change any
                // counter.
                if (result == null)
                {
                    logger.Debug("Feedback channel ping timed out. {0}", LogHelper.LogLine());
                }
                return result;
            }
            catch (Exception exception)
            {
                logger.Error(exception, exception.Message);
                _good = false;
                logger.Error(exception,
                              "Feedback channel error ({0}).", _codecInfo.EndpointId
                            );

                // These texts, including Init's own failure message, set NetworkErrorCount to the
                // limit. The increment below then pushes it past the limit, so the finally block
                // raises OnNetworkError in this same call. With a limit of 5, for example, 5 + 1 =
                // 6 > 5.
                if (exception.Message.Contains("channel init failed")
                    || exception.Message.Contains("channel failure")
                    || exception.Message.Contains("Client not connected."))
                {
                    // Fast track an ssh failure
                    NetworkErrorCount = D3CodecDriver.NETWORK_ERROR_LIMIT; // fast track failure
                }
                else if (exception.Message.Contains("Read Timeout"))
                {
                    // While calibrating, each read timeout raises the channel timeout by 500 ms,
                    // as long as it is below D3CodecDriver.MAX_TIMEOUT_VALUE; 2000 becomes 2500,
                    // then 3000.
                    if (_feedbackContext._ioChannel.TimeoutCalibration &&
                        _feedbackContext._ioChannel.TimeOutValue < D3CodecDriver.MAX_TIMEOUT_VALUE)
                    {
                        _feedbackContext._ioChannel.TimeOutValue += 500;
                    }
                    ReadTimeoutCount++;
                }

                NetworkErrorCount++;
            }
            finally
            {
                // After a failure _good is false, so only the error branch can fire. After a
                // success, OnConnectionEstablished runs if this call's Init brought the channel up
                // or no connection notice has been sent yet.
                if ((_good && previousGood == false) ||
                    (_good && bNotifiedOfConnection == false))
                {
                    OnConnectionEstablished(this, null);
                }
                else if (NetworkErrorCount > D3CodecDriver.NETWORK_ERROR_LIMIT)
                {
                    OnNetworkError(this, null);
                }
            }
            // Reached only through the catch path, so failures return null just as timeouts do.
            return null;
        }

        public object ExecCommand(string cmd, params object[] args)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: cmd: ({1}), args: (empty - {2})", LogHelper.LogMethod(),
                cmd, (args == null)
                );
            // Re-initializes a bad channel just as Send does, but here an Init failure propagates
            // to the caller instead of being counted.
            if (!_good)
            {
                Init();
            }

            if (args != null)
            {
                // Arguments are joined for the log only, with each one followed by a space and
                // nulls skipped: ("vol", null, 5) logs "vol 5 ".
                String paramStr = "";
                foreach (object obj in args)
                {
                    if (obj != null)
                    {
                        paramStr += String.Format("{0} ", obj.ToString());
                    }
                }
                logger.Trace("ExecCommand: {0} {1}", cmd, paramStr);
            }
            else
            {
                logger.Trace("ExecCommand: {0}", cmd);
            }

            XstCommand command = _codecDef.FindCommand(cmd);
            if (command == null)
            {
                // An unknown command name returns null rather than throwing.
                return null;
            }

            object result = null;
            lock (this)
            {
                // Args is set and used inside the same lock, because the feedback context is
                // shared with Poll.
                _feedbackContext.Args = args;
                result = command.Execute(_feedbackContext, true);
            }

            return result;
        }

        protected void OnFeedback(string input)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: input: ({1})", LogHelper.LogMethod(),
                input
                );
            // Sets the logging context the first time feedback arrives, provided the endpoint id
            // is positive.
            if (ServerLoggingTarget.CurrentContext == null && _codecInfo.EndpointId > 0)
            {
                ServerLoggingTarget.CurrentContext = _codecInfo.EndpointId;
            }

            if (string.IsNullOrEmpty(input) || input.Equals(Environment.NewLine))
                return;

            _lastActivityTime = DateTime.Now;
            logger.Trace("-----> OnFeedback ({0}): {1}", _feedbackContext._ioChannel.GetConnectionInfo(), input);
            try
            {
                this.ProcessData(input);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error in processing feedback.");
                // A processing error returns before the connection notice, so the parent hears of
                // a connection only after input has been processed without throwing.
                return;
            }

            if (Parent != null && bNotifiedOfConnection == false)
            {
                ((D3CodecDriver)Parent).Notify(this, "Connection established", NotificationType.ConnectionEstablished, false);
                bNotifiedOfConnection = true;
            }
        }

        private String FilterRemove(string targetStr, string filterStr)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: targetStr: ({1}), filterStr: ({2})", LogHelper.LogMethod(),
                targetStr, filterStr
                );
            string removeStr = targetStr;
            // Every match of the filter pattern is removed, so the filter "\r\n" turns "Vol 5\r\n"
            // into "Vol 5". An invalid pattern makes Regex throw, and the exception reaches
            // ThreadFunc's catch.
            if (System.Text.RegularExpressions.Regex.IsMatch(targetStr, filterStr))
            {
                removeStr = System.Text.RegularExpressions.Regex.Replace(targetStr, filterStr, "");
            }

            return removeStr;
        }

        private object FilterData(string fbPath, string input)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: fbPath: ({1}), input: ({2})", LogHelper.LogMethod(),
                fbPath, input
                );
            if (string.IsNullOrEmpty(input) || input.Equals(Environment.NewLine))
                return null;

            foreach (string filter in _feedbackFilterList)
            {
                input = this.FilterRemove(input, filter);
            }

            // Change detection sees the filtered text, not the raw response.
            var changedResult = _checker.FindChange(fbPath, input);
            if (changedResult != null)
            {
                logger.Trace("Found change for " + fbPath);
            }
            else
            {
                logger.Trace("Ignore change for " + fbPath);
            }

            return changedResult;
        }

        protected void ProcessData(string input)
        {
            logger.Trace("D3PollingFeedback {0} started. Parameters: input: ({1})", LogHelper.LogMethod(),
                input
                );
            // Check null strings and CR strings
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            else if (input.Equals(Environment.NewLine))
            {
                return;
            }
            else if (this._endOfData.Contains(input))
            {
                return;
            }

            if (this._codecDef.FeedbackChannel.Qualifier != null)
            {
                // Qualifiers are tried in definition order, and the first non-null result ends the
                // search. A qualifier that throws is logged, and the next one is tried.
                foreach (XstQualifier qual in this._codecDef.FeedbackChannel.Qualifier)
                {
                    try
                    {
                        object outmatch = qual.Process(_feedbackContext, input);
                        if (outmatch != null)
                        {
                            // found a match, break
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Error during feedback polling.");
                    }
                }
            }

        }

        private void OnConnectionEstablished(object sender, EventArgs args)
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            // ConnectionCount counts every event. The parent notice, counter reset and faster
            // interval happen only once per connection, until OnNetworkError clears
            // bNotifiedOfConnection.
            ConnectionCount++;

            if (Parent != null && bNotifiedOfConnection == false)
            {
                ((D3CodecDriver)Parent).Notify(this, "Connection established", NotificationType.ConnectionEstablished, false);
                bNotifiedOfConnection = true;
                ReadTimeoutCount = 0;
                NetworkErrorCount = 0;
                _interval = CONNECTED_POLLING_INTERVAL;
            }
        }

        private void OnNetworkError(object sender, EventArgs args)
        {
            logger.Trace("D3PollingFeedback {0} started.", LogHelper.LogMethod());
            if (_good == true)
            {
                _good = false;
            }

            // The parent is told on every call. Clearing bNotifiedOfConnection lets the next
            // success notify again, and polling drops back to 5000 ms.
            if (Parent != null)
            {
                ((D3CodecDriver)Parent).Notify(this, "Connection lost", NotificationType.ConnectionLost, true);
            }

            bNotifiedOfConnection = false;
            _interval = DISCONNECTED_POLLING_INTERVAL;
        }

        private void FeedbackStatusListener(object obj)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
        }

        public override void Dispose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Setting exitThread first makes ThreadFunc leave its loop after its current sleep or
            // poll.
            exitThread = true;

            // Kill the feedback poll thread
            var tries = 0;
            // no worker thread when the init script failed before starting it
            while (_workerThread != null && tries < 100)
            {
                // Waits up to 100 × 200 ms = 20 s for the thread to end before aborting it.
                System.Threading.Thread.Sleep(200);
                if (_workerThread.IsAlive == false)
                    break;
                tries++;
            }
            if (_workerThread != null && _workerThread.IsAlive)
            {
                logger.Error("Aborting polling thread {0} ({1})", _threadName, _codecInfo.EndpointId);
                _workerThread.Abort();
            }
            _workerThread = null;


            // Teardown messages run only while the channel is considered good. An exception from
            // one of them leaves Dispose before the channel is closed.
            if (_good)
            {
                if (_codecDef.FeedbackChannel.TearDown != null)
                {
                    foreach (XstMessage msg in this._codecDef.FeedbackChannel.TearDown)
                    {
                        msg.Execute(_feedbackContext, true);
                    }
                }
                System.Threading.Thread.Sleep(500);
            }

            // Detaches the handlers and closes the channel, then drops the reference. Poll, Send
            // and ExecCommand need a channel, so they must not run after this.
            UnregisterIoInterface();
           _feedbackContext._ioChannel.ioClose();
            _feedbackContext._ioChannel = null;

            _good = false;
            logger.Debug("Feedback Polling Dispose() complete ({0})", _codecInfo.EndpointId);
        }
    }
}
