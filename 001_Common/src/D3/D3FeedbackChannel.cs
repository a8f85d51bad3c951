/*
 * Keeps a feedback connection to a device and turns its incoming lines into codec results, plus
 * small converters between native values and a scaled range. D3FeedbackChannel gets lines from a
 * D3IOChannel through event handlers and passes them to the codec definition's qualifiers.
 * Multi-line blocks are buffered until an end line arrives. Init runs the definition's init
 * messages, retrying each one, and ExecCommand, Send and ForceFeedback call Init again whenever
 * _good is false. Send failures feed error counters that drive the "connection lost" and
 * "connection established" notifications sent to the parent D3CodecDriver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Xml.Serialization;
using NLog;

using Sellano.Common;

namespace Sellano.Codec.D3
{
    internal class D3FeedbackChannel : D3FeedbackInterfaceBase, IDisposable
    {
        /// <summary>
        /// Counts consecutive send failures. A successful Send and the first connection
        /// notification reset it, and once it exceeds NETWORK_ERROR_LIMIT, Send raises
        /// OnNetworkError.
        /// </summary>
        public int NetworkErrorCount = 0;
        public int ConnectionCount = 0;
        /// <summary>
        /// Counts Send failures whose message contains "Read Timeout"; a successful Send resets it
        /// to zero.
        /// </summary>
        public int ReadTimeoutCount = 0;
        private readonly XstCodec _codecDef = null;
        private Context _feedbackContext = null;
        private CodecInfo _codecInfo;

        /// <summary>
        /// Starts one hour in the past so that the two-second throttle in Init cannot block the
        /// first attempt.
        /// </summary>
        private DateTime _lastAttempt = DateTime.Now.AddHours(-1);

        public string _pingCommand = "";
        public string _forceFeedbackCommand = "";

        /// <summary>
        /// A line that exactly equals one of these markers is dropped by ProcessData, and
        /// registration merges the list into the IO channel's own markers.
        /// </summary>
        private List<string> _endOfData = new List<string>();
        private D3CodecNotificationInterface _d3NotificationInterface;

        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public override string PingCommand
        {
            get { return _pingCommand; }
            set { _pingCommand = value; }
        }

        public override string ForceFeedbackCommand
        {
            get { return _forceFeedbackCommand; }
            set { _forceFeedbackCommand = value; }
        }

        public override D3CodecNotificationInterface Notification
        {
            get { return _d3NotificationInterface; }
            // The setter also writes into the feedback context, so it relies on the constructor
            // having already created _feedbackContext.
            set
            {
                _d3NotificationInterface = value;
                _feedbackContext.notificationInterface = _d3NotificationInterface;
            }
        }

        /// <summary>
        /// Caps the lines buffered for one multi-line block; at the 301st line the block is
        /// processed even if no end line has arrived.
        /// </summary>
        private int MAX_FEEDBACK_ROUTER_COUNT = 300;
        /// <summary>
        /// Ceiling in milliseconds for read-timeout calibration. Send adds 500 to TimeOutValue on
        /// each timeout while the value is still below this.
        /// </summary>
        private int MAX_TIMEOUT_VALUE = 5000;
        private int NETWORK_ERROR_LIMIT = 4;

        private DateTime _lastActivityTime = DateTime.Now;
        // between State
        private XstQualifier betweenRouter = null;
        private int betweenRouterLineCount = 0;
        private StringBuilder betweenRouterBuffer = new StringBuilder();
        /// <summary>
        /// Set when Init starts. A send failure, network error or Dispose clears it, and the next
        /// ExecCommand, Send or ForceFeedback then calls Init again.
        /// </summary>
        private bool _good = false;

        public D3FeedbackChannel(Context ctx, XstCodec codecDef, CodecInfo codecInfo, D3IOChannel ioChannel, List<string> endOfDataList)
        {
            logger.Trace("D3FeedbackChannel starting...");
            _codecDef = codecDef;
            _codecInfo = codecInfo;
            _endOfData = endOfDataList;
            // The ping text is the send string of the first message of the definition's "Ping"
            // command, if that command exists.
            XstCommand cmd = _codecDef.FindCommand("Ping");
            if (cmd != null && cmd.Message != null && cmd.Message[0] != null)
            {
                this.PingCommand = cmd.Message[0].send;
            }

            // The channel uses its own child context, so the Args and IO channel set on it stay
            // separate from the parent context.
            _feedbackContext = ctx.CreateChild();
            _feedbackContext.ctxDescription = "Feedback";
            _feedbackContext._ioChannel = ioChannel;
            NetworkErrorCount = 0;
            ConnectionCount = 0;
        }

        override public void Init()
        {
            logger.Trace("Feedback {0} started.", LogHelper.LogMethod());

            // Throttles reconnects: a call less than two seconds after the previous attempt throws
            // at once, without touching the channel. For example, a call 1.5 s later fails.
            DateTime buffer = _lastAttempt.AddSeconds(2);
            if (buffer.CompareTo(DateTime.Now) > 0)
            {
                throw new Exception("Unable to connect");
            }
            logger.Debug("Initializing feedback channel ({0}), timeout count:{1}, error count:{2}. {3}", _codecInfo.EndpointId, ReadTimeoutCount, NetworkErrorCount, LogHelper.LogLine());
            _lastAttempt = DateTime.Now;

            _good = true;
            // Detaches the handlers and closes the channel before re-initialising, so
            // re-registering below does not subscribe the handlers twice.
            if (_feedbackContext._ioChannel != null)
            {
                this.UnregisterIoInterface();
            }
            _feedbackContext._ioChannel.InitChannel(this._feedbackContext.ctxDescription);
            RegisterIoInterface(_feedbackContext._ioChannel);

            // conn_retry is the index of the init message being run, and conn_count counts the
            // failures of that message.
            int conn_retry = 0;
            int conn_count = 0;
            bool is_init_fail = false;
            Exception error_cause = new Exception("None");
            // A message whose condition holds is executed. An exception leaves the index
            // unchanged, so the same message is tried again. With retry = 2, three attempts may
            // fail, and on the fourth pass conn_count is 3 > 2, which aborts init.
            while(conn_retry < _codecDef.FeedbackChannel.Init.Length)
            {
                try
                {
                    XstMessage current_init = _codecDef.FeedbackChannel.Init[conn_retry];
                    if (conn_count > current_init.retry)
                    {
                        is_init_fail = true;
                        break;
                    }
                    if (current_init.EvaluateCondition(this._feedbackContext))
                    {
                        current_init.Execute(this._feedbackContext, false);
                    }
                    conn_count = 0;
                    conn_retry += 1;
                }
                catch(Exception e)
                {
                    logger.Error(e, e.Message);
                    conn_count += 1;
                    error_cause = e;
                }
            }

            // The thrown text carries the last caught error and contains "channel init failed",
            // which Send matches to push NetworkErrorCount to the limit.
            if (is_init_fail)
            {
                throw new Exception(String.Format("Feedback channel init failed: {0}", error_cause.Message));
            }

            // A short pause and a flush drop any data left over from the init exchange. Enabling
            // calibration lets later read timeouts raise TimeOutValue in Send.
            System.Threading.Thread.Sleep(200);
            _feedbackContext._ioChannel.ioFlush();
            _feedbackContext._ioChannel.TimeoutCalibration = true;
        }

        public override void RegisterIoInterface(D3IOChannel io)
        {
            logger.Trace("Feedback {0} started. Parameters: io: (empty - {1})", LogHelper.LogMethod(), io == null);
            _feedbackContext._ioChannel = io;
            _feedbackContext._ioChannel.ChannelDescription = "Feedback";

            _feedbackContext._ioChannel.OnInput += OnFeedback;
            _feedbackContext._ioChannel.OnError += OnNetworkError;
            _feedbackContext._ioChannel.OnInit += OnInit;
            _feedbackContext._ioChannel.OnConnectionEstablished += OnConnectionEstablished;
            _feedbackContext._ioChannel.ChannelId = _codecInfo.EndpointId;
            // Adds only the markers not already present, so registering again does not duplicate
            // entries.
            _feedbackContext._ioChannel.EndOfDataMarkers.AddRange(_endOfData.FindAll(m => !_feedbackContext._ioChannel.EndOfDataMarkers.Contains(m)));
        }

        public override void UnregisterIoInterface()
        {
            logger.Trace("Feedback {0} started.", LogHelper.LogMethod());
            // Without a channel IO interface, the handlers stay attached and the channel is not
            // closed.
            if (!_feedbackContext._ioChannel.HasChannelIoInterface)
            {
                return;
            }
            _feedbackContext._ioChannel.OnInput -= OnFeedback;
            _feedbackContext._ioChannel.OnError -= OnNetworkError;
            _feedbackContext._ioChannel.OnInit -= OnInit;
            _feedbackContext._ioChannel.OnConnectionEstablished -= OnConnectionEstablished;

            _feedbackContext._ioChannel.ioClose();
        }

        private void OnInit(object sender, EventArgs args)
        {
            logger.Trace("D3FeedbackChannel: OnInit");
            // The channel's init event runs the full Init, including the two-second throttle.
            Init();
        }

        public object ExecCommand(string cmd, params object[] args)
        {
            logger.Trace("Feedback {0} started. Parameters: cmd: ({1}), args: (empty - {2})", LogHelper.LogMethod(), cmd, args == null);
            if (!_good)
            {
                Init();
            }

            if (args != null)
            {
                // Builds a space-separated argument list for the trace log and skips null
                // arguments.
                string argsString = "";

                foreach (var arg in args)
                {
                    if (arg != null)
                    {
                        argsString += String.Format("{0} ", arg.ToString());
                    }
                }
                logger.Trace("ExecCommand: {0} {1}", cmd, argsString);
            }
            else
            {
                logger.Trace("ExecCommand: {0}", cmd);
            }

            XstCommand d3Cmd = _codecDef.FindCommand(cmd);
            // An unknown command name returns null, and nothing is sent.
            if (d3Cmd == null)
            {
                return null;
            }

            object result = null;
            // Locking on the instance serialises commands, because Args on the shared context must
            // belong to the command being executed.
            lock (this)
            {
                _feedbackContext.Args = args;
                _lastActivityTime = DateTime.Now;
                result = d3Cmd.Execute(_feedbackContext, true);
            }
            return result;
        }

        protected void Send(string msg)
        {
            logger.Trace("Feedback {0} started. Parameters: msq: ({1})", LogHelper.LogMethod(), msg);
            // Saves the previous state so the finally block can tell a recovery apart from a
            // channel that was already good.
            bool oldIsGood = _good;
            try
            {
                if (!_good)
                {
                    Init();
                }
                // A null reply is only logged as a timeout. It counts as success, so both counters
                // are reset below.
                object result = _feedbackContext._ioChannel.ioWriteSync(msg);
                if (result == null)
                {
                    logger.Debug("Feedback channel ping timed out. {0}", LogHelper.LogLine());
                }

                ReadTimeoutCount = 0;
                NetworkErrorCount = 0;
            }
            catch (Exception e_0)
            {
                logger.Error(e_0, "Send error.");
                _good = false;

                logger.Error(e_0, String.Format("Feedback channel error ({0}).", _codecInfo.EndpointId));
                // Failures are sorted by their message text. Init or connection failures set the
                // counter to the limit, and the increment below then passes it, so "connection
                // lost" is sent at once: with a limit of 4 the counter goes 4 → 5 > 4.
                if (e_0.Message.Contains("channel init failed") || e_0.Message.Contains("channel failure") || e_0.Message.Contains("Client not connected."))
                {
                    NetworkErrorCount = NETWORK_ERROR_LIMIT;
                }
                else if (e_0.Message.Contains("Read Timeout"))
                {
                    // With calibration on, each read timeout lengthens the channel timeout by 500
                    // ms while it is still below MAX_TIMEOUT_VALUE. Other error kinds need five
                    // consecutive failures before the counter exceeds 4.
                    if (_feedbackContext._ioChannel.TimeoutCalibration && _feedbackContext._ioChannel.TimeOutValue < MAX_TIMEOUT_VALUE)
                    {
                        _feedbackContext._ioChannel.TimeOutValue += 500;
                        logger.Trace("{0} TimeoutCalibration: {1}", _feedbackContext._ioChannel.ChannelDescription, _feedbackContext._ioChannel.TimeOutValue);
                    }
                    ReadTimeoutCount++;
                }
                NetworkErrorCount++;
            }
            finally
            {
                // A failure always clears _good, so the first branch runs only after a success,
                // either a recovery or a connection never yet announced. Otherwise an exceeded
                // limit reports the loss.
                if ((_good && !oldIsGood) || (_good && !bNotifiedOfConnection))
                {
                    OnConnectionEstablished(this, null);
                }
                else if (NetworkErrorCount > NETWORK_ERROR_LIMIT)
                {
                    OnNetworkError(this, null);
                }
            }
        }

        override public void Ping()
        {
            logger.Trace("Command {0} started.", LogHelper.LogMethod());
            // With no ping configured nothing is sent and the activity time is left unchanged.
            if (!String.IsNullOrEmpty(PingCommand))
            {
                _lastActivityTime = DateTime.Now;
                this.Send(PingCommand);
            }
        }

        protected void OnFeedback(string input)
        {
            logger.Trace("Feedback {0} started. Parameters: input: ({1})", LogHelper.LogMethod(), input);

            // Tags the logging context with the endpoint id when no context is set and the id is
            // positive.
            if (ServerLoggingTarget.CurrentContext == null && _codecInfo.EndpointId > 0)
            {
                ServerLoggingTarget.CurrentContext = _codecInfo.EndpointId;
            }

            if (String.IsNullOrEmpty(input) || input.Equals(System.Environment.NewLine))
            {
                return;
            }
            _lastActivityTime = DateTime.Now;
            logger.Trace("-----> OnFeedback ({0}): {1}", _feedbackContext._ioChannel.GetConnectionInfo(), input);
            // Processing errors are logged and swallowed, and the connection notification below is
            // skipped for that line.
            try
            {
                ProcessData(input);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error in processing feedback.");
                return;
            }

            // The first successfully processed line also counts as proof of connection and
            // triggers the one-time notification.
            if (Parent != null)
            {
                if (!bNotifiedOfConnection)
                {
                    ((D3CodecDriver)Parent).Notify(this, "Connection established", NotificationType.ConnectionEstablished, false);
                    bNotifiedOfConnection = true;
                }
            }
        }

        protected void ProcessData(string input)
        {
            logger.Trace("Feedback {0} started. Parameters: input: ({1})", LogHelper.LogMethod(), input);
            if (String.IsNullOrEmpty(input) || input.Equals(System.Environment.NewLine))
            {
                return;
            }
            // Only exact matches of a whole line are treated as end-of-data markers.
            if (_endOfData != null && _endOfData.Contains(input))
            {
                return;
            }

            // Inside a block every line is appended, including the end line. The whole block is
            // handed to the qualifier as one newline-joined string, and the block state is then
            // cleared.
            if (betweenRouter != null)
            {
                betweenRouterBuffer.AppendLine(input);
                betweenRouterLineCount++;
                if (betweenRouter.IsBetweenEnd(input) || betweenRouterLineCount > MAX_FEEDBACK_ROUTER_COUNT)
                {
                    betweenRouter.Process(_feedbackContext, betweenRouterBuffer.ToString());
                    betweenRouter = null;
                }
                return;
            }

            if (_codecDef.FeedbackChannel.Qualifier != null)
            {
                // Qualifiers are tried in order. The first whose start test matches opens a block
                // for this line. Otherwise the first that returns a non-null result claims the
                // line. An exception in one qualifier is logged, and the next qualifier is tried.
                foreach (XstQualifier q in _codecDef.FeedbackChannel.Qualifier)
                {
                    try
                    {
                        if (q.IsBetweenStart(input))
                        {
                            betweenRouter = q;
                            betweenRouterBuffer.Clear();
                            betweenRouterBuffer.AppendLine(input);
                            betweenRouterLineCount = 1;
                            break;
                        }
                        object result = q.Process(_feedbackContext, input);
                        if (result != null || this.betweenRouter != null)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error during feedback result invocation.");
                    }
                }
            }
        }

        protected override void ForceFeedbackByPath(String path)
        {
            logger.Trace("Feedback {0} started. Not Implemented", LogHelper.LogMethod());
        }

        public override void Pause()
        {
            logger.Trace("Feedback {0} started. Not Implemented", LogHelper.LogMethod());
        }

        public override void Resume()
        {
            logger.Trace("Feedback {0} started. Not Implemented", LogHelper.LogMethod());
        }
        public override void ForceFeedback()
        {
            logger.Trace("Feedback {0} started.", LogHelper.LogMethod());
            if (!_good)
            {
                Init();
            }
            // A configured ForceFeedbackCommand is sent as raw text. Otherwise the definition's
            // "ForceFeedback" command is executed if it exists.
            if (!String.IsNullOrEmpty(this.ForceFeedbackCommand))
            {
                this.Send(this.ForceFeedbackCommand);
            }
            else
            {
                XstCommand cmd = _codecDef.FindCommand("ForceFeedback");
                if (cmd != null)
                {
                    cmd.Execute(_feedbackContext, true);
                }
            }
        }

        void OnConnectionEstablished(object sender, EventArgs args)
        {
            logger.Trace("Feedback {0} started.", LogHelper.LogMethod());
            // Counted on every event, even when the connection was already announced.
            ConnectionCount++;
            if (Parent != null)
            {
                // The notification and the counter reset happen only once per connection, until
                // OnNetworkError clears the flag.
                if (!bNotifiedOfConnection)
                {
                    ((D3CodecDriver)Parent).Notify(this, "Connection established", NotificationType.ConnectionEstablished, false);
                    bNotifiedOfConnection = true;
                    ReadTimeoutCount = 0;
                    NetworkErrorCount = 0;
                }
            }
        }

        void OnNetworkError(object sender, EventArgs args)
        {
            logger.Trace("Feedback {0} started.", LogHelper.LogMethod());
            if (_good == true)
            {
                _good = false;
            }
            if (Parent != null)
            {
                ((D3CodecDriver)Parent).Notify(this, "Connection lost", NotificationType.ConnectionLost, true);
            }
            // Clearing the flag lets the next successful Send or processed line announce the
            // connection again.
            bNotifiedOfConnection = false;
        }

        public override void Dispose()
        {
            logger.Trace("Feedback {0} started.", LogHelper.LogMethod());
            // not yet disposed, whether or not the channel is still good
            if (_feedbackContext._ioChannel != null)
            {
                // Waits briefly before detaching and closing the channel. Setting the channel to
                // null makes a second Dispose skip this block.
                System.Threading.Thread.Sleep(500);
                UnregisterIoInterface();
                _feedbackContext._ioChannel = null;
                _good = false;
            }
            logger.Debug("Feedback Dispose() complete ({0}). {1}", _codecInfo.EndpointId, LogHelper.LogLine());
        }

    }

    internal class D3DataStreamer
    {
        private Context _ctx;

        public D3DataStreamer(Context ctx, string input)
        {
            _ctx = ctx;
        }
    }

    /// <summary>
    /// Maps between a native range [min, max] and 0–100, rounding half up; the one-argument
    /// constructor keeps min at 0. With min 0 and max 255, ToNative(50) = 12750/100 + 0.5 = 128.0 →
    /// 128, and ToNormalized(128) = 12800/255 + 0.5 ≈ 50.7 → 50.
    /// </summary>
    internal class D3IntegerNormalizer : ID3Normalizer
    {
        readonly private int _nativeMin;
        readonly private int _nativeMax = 100;

        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public D3IntegerNormalizer(int max)
        {
            logger.Trace("D3IntegerNormalizer starting...");
            _nativeMax = max;
        }
        public D3IntegerNormalizer(int min, int max)
        {
            logger.Trace("D3IntegerNormalizer starting...");
            _nativeMin = min;
            _nativeMax = max;
        }
        public object ToNative(object value)
        {
            logger.Trace("D3IntegerNormalizer {0} started. Parameters: value: ({1})", LogHelper.LogMethod(), (int)value);
            // The (int) cast truncates, so adding 0.5 first gives rounding to the nearest value
            // for non-negative results.
            return (int)(((int)value * (_nativeMax - _nativeMin)) / 100.0 + 0.5 + _nativeMin);
        }
        public object ToNormalized(object value)
        {
            logger.Trace("D3IntegerNormalizer {0} started. Parameters: value: ({1})", LogHelper.LogMethod(), (int)value);
            return (int)((((int)value - _nativeMin) * 100.0) / (_nativeMax - _nativeMin) + 0.5);
        }
    }

    /// <summary>
    /// Converts by dividing or multiplying by max, using integer division. With max 10,
    /// ToNative(25) = 2 and ToNormalized(2) = 20, so the remainder is lost.
    /// </summary>
    internal class ScaleInteger : ID3Normalizer
    {
        readonly private int _nativeMin;
        readonly private int _nativeMax = 100;

        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public ScaleInteger(int max)
        {
            logger.Trace("ScaleInteger starting...");
            _nativeMax = max;
        }
        public ScaleInteger(int min, int max)
        {
            logger.Trace("ScaleInteger starting...");
            _nativeMin = min;
            _nativeMax = max;
        }
        public object ToNative(object value)
        {
            logger.Trace("ScaleInteger {0} started. Parameters: value: ({1})", LogHelper.LogMethod(), (int)value);
            return (int)value / _nativeMax;
        }
        public object ToNormalized(object value)
        {
            logger.Trace("ScaleInteger {0} started. Parameters: value: ({1})", LogHelper.LogMethod(), (int)value);
            return (int)value * _nativeMax;
        }
    }

    internal class ScaleDouble : ID3Normalizer
    {
        readonly private double _nativeMin;
        readonly private double _nativeMax = 100;

        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public ScaleDouble(double max)
        {
            logger.Trace("ScaleDouble starting...");
            _nativeMax = max;
        }
        public ScaleDouble(double min, double max)
        {
            logger.Trace("ScaleDouble starting...");
            _nativeMin = min;
            _nativeMax = max;
        }
        public object ToNative(object value)
        {
            logger.Trace("ScaleDouble {0} started. Parameters: value: ({1})", LogHelper.LogMethod(), value);
            return (Double)value / _nativeMax;
        }
        public object ToNormalized(object value)
        {
            logger.Trace("ScaleDouble {0} started. Parameters: value: ({1})", LogHelper.LogMethod(), value);
            double val = Convert.ToDouble(value);
            return val * _nativeMax;
        }
    }
}
