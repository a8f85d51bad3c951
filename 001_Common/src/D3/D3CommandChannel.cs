/*
 * Runs the command channel of one codec driver: it owns a child of the driver's Context, bound to
 * an IO channel, and executes codec-defined commands (init, ping, data monitor, call polling,
 * named commands) through it. Whenever `_good` is false, `Send`, `ExecCommand` and the
 * argument-taking `DataMonitor` call `Init` first. `Init` detaches the old IO hooks, initialises
 * and registers the IO channel, then runs the Init messages with per-message retries. Failures go
 * through `HandleCommandChannelExceptions`, which raises the error counters. Once
 * `NetworkErrorCount` passes the driver limit, `OnNetworkError` marks the channel bad and notifies
 * the driver once. `OnConnectionEstablished` notifies once on recovery and clears the counters.
 * Outside `Init`, each command execution holds a lock on the instance because all of them write
 * the one shared context's `Args`.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using System.Threading;
using Sellano.Common;

namespace Sellano.Codec.D3
{
/// <summary>
/// Command channel of a D3 codec driver
/// </summary>
public class D3CommandChannel : IDisposable, ID3CommandChannel
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        readonly XstCodec _codecDef;
        /// <summary>
        /// Child of the driver context; every command writes its arguments into this one object's
        /// `Args`, which is why executions are serialised with `lock (this)`.
        /// </summary>
        Context _commandCtx;

        /// <summary>
        /// Merged into the IO channel's `EndOfDataMarkers` on each registration, skipping markers
        /// the channel already has.
        /// </summary>
        List<String> _endOfData;

        /// <summary>
        /// Set only after `Init` has run every init message; cleared by a failed `Send`, by
        /// `OnNetworkError` and by `Dispose`.
        /// </summary>
        bool _good;

        // Register IO Interface
        public XstCommandChannelProtocol _connectionProtocol;

        // This channel declares itself lost to prevent pinging a bad
        // channel. It outemscapes connection lost/restored messages
        // to registered listeners
        bool bNotifiedOfConnection;

        /// <summary>
        /// Works as a pair with `bNotifiedOfConnection`: each handler sets its own flag and clears
        /// the other, so each notification fires once per change of state.
        /// </summary>
        bool bNotifiedOfConnectionLost;

        D3CodecDriver _driver;
        /// <summary>
        /// DataMonitor command for this channel's protocol; null when the codec defines none, which
        /// makes both `DataMonitor` overloads return an empty list.
        /// </summary>
        internal XstCommand _dmonCommand;

        /// <summary>
        /// Raw text of the first message of the codec's "Ping" command; `Ping` sends nothing while
        /// this is null or empty.
        /// </summary>
        public String PingCommand { get; set; }

        public Boolean HasDataMonitor
        {
            get { return _dmonCommand != null; }
        }

        CodecInfo _codecInfo;

        public int NetworkErrorCount = 0;       // count of consecutive network errors
        public int ReadTimeoutCount = 0;        // count of consecutive read timeouts
        /// <summary>
        /// Nonzero means the previous `DataMonitor(args)` call hit a read timeout; the next call
        /// flushes the channel before running.
        /// </summary>
        internal int _dataMonitorTimeoutCount = 0;
        /// <summary>
        /// Starts an hour in the past so the first `Init` is never refused by the two-second
        /// throttle.
        /// </summary>
        internal DateTime _lastInitAttempt = DateTime.Now.AddHours(-1);
        public int initCount = 0;
        public int ConnectionCount = 0;

        /// <summary>
        /// The command context comes from `driverCtx.CreateChild()`, so it copies the driver's
        /// username, password and host as locals and falls back to the driver context for other
        /// names. The ping lookup ignores the protocol, while the DataMonitor lookup is limited to
        /// `connectionProtocol`.
        /// </summary>
        public D3CommandChannel(
            D3CodecDriver driver,
            Context driverCtx,
            XstCodec codecDef,
            CodecInfo codecInfo,
            D3IOChannel ioInterface,
            List<String> endOfDataList,
            XstCommandChannelProtocol connectionProtocol
            )
        {
            logger.Trace("D3CommandChannel starting...");
            _driver = driver;

            _codecDef = codecDef;

            _codecInfo = codecInfo;

            // Store end of data lists
            _endOfData = endOfDataList;
            _connectionProtocol = connectionProtocol;

            // Setup ping.
            XstCommand pingCmd = _codecDef.FindCommand("Ping");
            if (pingCmd != null && pingCmd.Message != null && pingCmd.Message[0] !=null)
            {
                PingCommand = pingCmd.Message[0].send;
            }

            _dmonCommand = _codecDef.FindCommand("DataMonitor", connectionProtocol);

            // Create the command context based on driver context
            _commandCtx = driverCtx.CreateChild();
            _commandCtx.ctxDescription = "Command";
            _commandCtx._ioChannel = ioInterface;
        }

        /// <summary>
        /// The IO channel picks the new description up only at the next `Init`, which passes it to
        /// `InitChannel` and copies it in `RegisterIoInterface`.
        /// </summary>
        internal void SetContextDescription(String ctxDescription)
        {
            _commandCtx.ctxDescription = ctxDescription;
        }

        // Call Init to connect the designated control channel to the
        // device if it is disconnected.
        public void Init()
        {
            logger.Trace("Command {0} started.", LogHelper.LogMethod());

            // Check throttling mechanism, maximum one init attempt per 2 seconds
            DateTime releaseThrottle = _lastInitAttempt.AddSeconds(2);
            // Refuses a call made less than two seconds after the last attempt. Example: last
            // attempt at t=0.5s and a call at t=1.9s gives a release time of 2.5s, which is still
            // in the future, so it throws. Its "Unable to connect" message matches none of the
            // special texts in `HandleCommandChannelExceptions`, so there it adds only one error.
            if (releaseThrottle.CompareTo(DateTime.Now) > 0)
            {
                // Avoid re-running Init too frequently
                throw new Exception("Unable to connect");
            }

            logger.Debug("Initializing command channel ({0}) (EndpointId {1}), timeout count:{2} error count:{3}. {4}", 
                _connectionProtocol, _codecInfo.EndpointId, ReadTimeoutCount, NetworkErrorCount, LogHelper.LogLine());

            // Detaches the previous event handlers and closes the old connection so that
            // re-registration does not subscribe the handlers twice; a failure here is only logged
            // and init goes on.
            try
            {
                UnregisterIoInterface();
            }
            catch (Exception exception)
            {
                logger.Error(exception, exception.Message + " UnregisterIoInterface exception");
            }

            // Stamped before the channel is initialised, so an attempt that then fails still
            // starts the throttle window.
            _lastInitAttempt = DateTime.Now;
            
            // Invoke the 'Init' command first

            _commandCtx._ioChannel.InitChannel(_commandCtx.ctxDescription);

            //SNMP channels set up the ioInterface in their
            //init command channel - don't re-register or re-assemble
            if (_commandCtx._ioChannel.CodecProtocol != XstConnectionProtocol.snmp)
            {
                // Register the codecs IO receive events.
                RegisterIoInterface(_commandCtx._ioChannel);
            }

            // Run through and execute init commands
            int k = 0;
            // Counts consecutive failures of the current init message only; it is reset when a
            // message succeeds or is skipped by its condition.
            int retry = 0;
            XstMessage msg;
            bool bfail = false;
            // Keeps the last failure so that the final error message can include it.
            Exception exception1 = new Exception("None");

            // `SingleOrDefault` throws if more than one command channel is declared for the same
            // protocol.
            XstCommandChannel cmdChannel = _codecDef.CommandChannel.SingleOrDefault(p => p.protocol == _connectionProtocol);
            if (cmdChannel == null)
            {
                throw new Exception("Command channel was not found");
            }

            if (cmdChannel.Init.Items != null)
            {
                // A failing message is repeated until `retry` exceeds its own `msg.retry`.
                // Example: with `msg.retry` = 2, attempts one to three each fail and leave `retry`
                // at 1, 2, then 3. The next pass sees 3 > 2 and stops the loop.
                while (k < cmdChannel.Init.Items.Length)
                {
                    try
                    {
                        msg = cmdChannel.Init.Items[k];

                        if (retry > msg.retry)
                        {
                            bfail = true;
                            break;
                        }

                        if (msg.EvaluateCondition(_commandCtx))
                        {
                            msg.Execute(_commandCtx, false);
                        }

                        retry = 0;
                        k++;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, e.Message);
                        retry++;
                        exception1 = e;
                    }
                }
            }
            
            // The text "channel init failed" is one of the messages
            // `HandleCommandChannelExceptions` looks for, and it raises the error count straight
            // to the limit.
            if (bfail)
            {
                throw new Exception(string.Format("Command channel init failed: {0}", exception1.Message));
            }

            // good only once the channel and its init commands have succeeded
            _good = true;

            // After a short pause, the flush discards whatever arrived during init. Turning on
            // `TimeoutCalibration` lets read timeouts extend `TimeOutValue`.
            Thread.Sleep(200);
            _commandCtx._ioChannel.ioFlush();

            _commandCtx._ioChannel.TimeoutCalibration = true;

        }

        // Register the codecs IO receive events.
        void RegisterIoInterface(D3IOChannel io) 
        {
            logger.Trace("Command {0} started. Parameters: io: (empty - {1})", LogHelper.LogMethod(), (io == null));
            
            _commandCtx._ioChannel = io;
            _commandCtx._ioChannel.ChannelDescription = _commandCtx.ctxDescription;
            
            // Events on the channel interface
            _commandCtx._ioChannel.OnError += OnNetworkError;
            _commandCtx._ioChannel.OnConnectionEstablished += OnConnectionEstablished;

            // Reference to the codec for errors.
            _commandCtx._ioChannel.ChannelId = _codecInfo.EndpointId;

            // Only markers not already present are added, so repeated `Init` calls do not grow the
            // list.
            _commandCtx._ioChannel.EndOfDataMarkers.AddRange(_endOfData.FindAll(m => !_commandCtx._ioChannel.EndOfDataMarkers.Contains(m)));

            // Installation of per channel listeners
            XstCommandChannel channel = _codecDef.CommandChannel.Single(c => c.protocol == _connectionProtocol);

            // Setup read/write protocol
            XstConnection connection = channel.Connection;
            // A feedback split is registered only when the channel has a Connection element with a
            // non-empty `feedbackSplit`.
            if (channel.Connection!=null && !String.IsNullOrEmpty(connection.feedbackSplit))
            {
                _commandCtx._ioChannel.RegisterFeedbackSplit(connection.feedbackSplit);
            }
        }

        // Unregister the codecs IO receive events.
        void UnregisterIoInterface()
        {
            // Does nothing unless the channel exists and reports an IO interface; only then are
            // the handlers removed and the connection closed.
            logger.Trace("Command {0} started.", LogHelper.LogMethod());
            
            // Check that the ioChannel exists
            if (_commandCtx._ioChannel != null &&
                _commandCtx._ioChannel.HasChannelIoInterface)
            {
                _commandCtx._ioChannel.OnError -= OnNetworkError;
                _commandCtx._ioChannel.OnConnectionEstablished -= OnConnectionEstablished;
                _commandCtx._ioChannel.ioClose();
            }
        }

        void TimerTaskOnTaskError(object sender, EventArgs eventArgs)
        {
            logger.Trace("Command {0} started.", LogHelper.LogMethod());

            // The sender must be the Exception itself; any other sender type makes this cast
            // throw.
            Exception e = (Exception) sender;
            logger.Error(e, "Command ping error.");

        }

        // Execute the codec specific ping command
        public void Ping()
        {
            // Holding the lock keeps the ping from running while another command is using the
            // shared context.
            lock (this)
            {
                logger.Trace("Command {0} started.", LogHelper.LogMethod());
                if (!String.IsNullOrEmpty(PingCommand))
                {
                    Send(PingCommand);
                }
            }
        }

        // Send raw text to the device - catch timeout conditions here
        protected void Send(String msg)
        {
            logger.Trace("Command {0} started. Parameters: msq: ({1})", LogHelper.LogMethod(), msg);

            // Captured before the attempt so that the `finally` block can detect a change from bad
            // to good.
            bool wasGood = _good;

            try
            {
                // Any exception from `Init`, including the throttle refusal, goes to the catch
                // below and counts as a channel error.
                if (!_good)
                {
                    Init();
                }
                object receivedData = _commandCtx._ioChannel.ioWriteSync(msg);

                // A null reply is only logged; the write still counts as a success, and the
                // counters are cleared.
                if (receivedData == null)
                {
                    logger.Debug("Command channel ping timed out. {0}", LogHelper.LogLine());
                }

                // Success, clear error counters
                ClearNetworkErrorCounters();
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);

                // Marking the channel bad makes the next `Send`, `ExecCommand` or
                // `DataMonitor(args)` run `Init` again.
                _good = false;
                HandleCommandChannelExceptions(e);
            }
            finally
            {
                // If the write succeeded, 
                if (_good && !wasGood || 
                   (_good && !this.bNotifiedOfConnection))
                {
                     // Raised on a change from bad to good, or while good with no notification yet
                     // sent; `OnConnectionEstablished` also checks its own flag, so the driver is
                     // told once.
                     OnConnectionEstablished(this, null);
                }
                else if (NetworkErrorCount > D3CodecDriver.NETWORK_ERROR_LIMIT)
                {
                     // Connection loss is reported only after the error count is strictly above
                     // the driver limit.
                     OnNetworkError(this, null);
                }
            }
        }

        void HandleCommandChannelExceptions(Exception e)
        {
            logger.Error(e, String.Format("Command channel error ({0}).", _codecInfo.EndpointId));

            // Increment throttle variables
            if (e.Message.Contains("channel init failed")  ||
                e.Message.Contains("channel failure")      ||
                e.Message.Contains("Client not connected."))
            {
                // Example of the jump: with the limit at L, the count is set to L and then
                // incremented below to L+1. That is above L, so the caller reports the connection
                // lost at once.
                NetworkErrorCount = D3CodecDriver.NETWORK_ERROR_LIMIT;
            }
            else if (e.Message.Contains("Read Timeout"))
            {
                // While calibration is on and the timeout is below the maximum, each read timeout
                // adds 500; for example, 2000 becomes 2500.
                if (_commandCtx._ioChannel.TimeoutCalibration && !(_commandCtx._ioChannel.TimeOutValue >= D3CodecDriver.MAX_TIMEOUT_VALUE))
                {
                    _commandCtx._ioChannel.TimeOutValue += 500;
                }
                ReadTimeoutCount++;
            }

            // Every exception adds one, including those matched above.
            NetworkErrorCount++;
        }

        // The connection has been made and connection has been established.
        // Data will be pushed by Event Listeners and calls to Ping() and Exec();
        // Process only one time.
        void OnConnectionEstablished(object sender, EventArgs args)
        {
            logger.Trace("Command {0} started. CommandChannel Notification ({1}): ConnectionEstablished (Con:{2} Error:{3})",
                LogHelper.LogMethod(), _codecInfo.EndpointId, ConnectionCount, NetworkErrorCount);
            // Also clears the error counters, so a later notification needs fresh errors before
            // the connection is reported lost again.
            if (!bNotifiedOfConnection)
            {
                _driver.Notify(this, "Connection established", NotificationType.ConnectionEstablished, false);
                bNotifiedOfConnection = true;
                bNotifiedOfConnectionLost = false;
                ClearNetworkErrorCounters();
            }
        }

        // The connection has had a problem and is down.
        void OnNetworkError(object sender, EventArgs args)
        {
            logger.Trace("Command {0} started. CommandChannel Notification ({1}): OnNetworkError (Con:{2} Error:{3})",
                LogHelper.LogMethod(), _codecInfo.EndpointId, ConnectionCount, NetworkErrorCount);

            //Notify a lost connection if it has not yet been notified.
            if (!bNotifiedOfConnectionLost)
            {
                // Clearing `_good` forces the next command to run `Init` again.
                if (_good)
                {
                    _good = false;
                }
                _driver.Notify(this, "Connection lost", NotificationType.ConnectionLost, true);
                bNotifiedOfConnectionLost = true;
                bNotifiedOfConnection = false;
            }
        }

        // Execute a named command in the control channel.
        public object ExecCommand(String cmd, params object[] args)
        {
            logger.Trace("Command {0} started. Parameters: cmd: ({1}), args: (empty - {2})", LogHelper.LogMethod(), cmd, (args == null));
            
            // Unlike `Send`, this has no catch: an `Init` failure, including the throttle, reaches
            // the caller, and the error counters are not touched.
            if (!_good)
            {
                Init();
            }

            if (args != null && args.Length > 0)
            {
                string s = "";
                foreach (object o in args)
                {
                    if (o != null)
                    {
                        s += (string.Format("{0} ", o.ToString()));
                    }
                }
                logger.Trace("ExecCommand: {0} {1}", cmd, s);
            }
            else
            {
                logger.Trace("ExecCommand: {0}", cmd);
            }

            // An unknown command name returns null with no error, which looks the same as a
            // command that produced no result.
            XstCommand cmdClass = _codecDef.FindCommand(cmd, _connectionProtocol);
            if (cmdClass == null)
            {
                return null;
            }

            object result = null;
            lock (this)
            {
                // The arguments are stored under the lock because the context is shared; this call
                // uses the default exception handling of `Execute`.
                _commandCtx.Args = args;
                result = cmdClass.Execute(_commandCtx);
            }
            return result;
        }

        //Execute the DataMonitor command.
        public List<Object> DataMonitor()
        {
            // Runs without `Init`, error handling or counter updates; a non-null result has to be
            // an object array, or the cast throws.
            logger.Trace("Command {0} started.", LogHelper.LogMethod());

            List<Object> rObject = new List<Object>();

            if (_dmonCommand != null)
            {
                object data;
                lock (this)
                {
                    _commandCtx.Args = new object[0];
                    data = _dmonCommand.Execute(_commandCtx);
                }
                if (data != null)
                {
                    rObject.AddRange((Object[])data);
                }
            }
            return rObject;
        }

        // Execute the DataMonitor command.
        public List<Object> DataMonitor(params object[] args)
        {
            logger.Trace("Command {0} started. Parameters: args: (empty - {1})", LogHelper.LogMethod(), (args == null));
            if (!_good)
            {
                Init();
            }
            
            // A previous timeout may have left a late reply in the channel; it is flushed so that
            // it is not read as this call's data.
            if (_dataMonitorTimeoutCount != 0)
            {
                // If a timeout has occured, flush the channel
                logger.Debug("Data monitor timeout occurred, flushing channel... {0}", LogHelper.LogLine());
                _commandCtx._ioChannel.ioFlush();
                _dataMonitorTimeoutCount = 0;
            }
            
            List<Object> rObject = new List<Object>();
            if (_dmonCommand != null)
            {
                object result = null;
                // Always zero at this point, because any nonzero count was reset just above; the
                // check after the try therefore asks whether this call timed out.
                int originalTimeoutCount = _dataMonitorTimeoutCount;
                try
                {
                    lock (this)
                    {
                        _commandCtx.Args = args;
                        // Cleared before execution so that no object from an earlier run carries
                        // over into this one.
                        _commandCtx.lastObject = null;
                        result = _dmonCommand.Execute(_commandCtx, false);
                    }
                    if (result != null)
                    {
                        rObject.AddRange((Object[])result);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                    HandleCommandChannelExceptions(e);

                    // Only read timeouts mark the result as discarded; other failures still return
                    // the list.
                    if (e.Message.Contains("Read Timeout"))
                    {
                        _dataMonitorTimeoutCount++;
                    }
                }
                finally
                {
                    if (NetworkErrorCount > D3CodecDriver.NETWORK_ERROR_LIMIT)
                    {
                        OnNetworkError(this, null);
                    }
                }

                // Returns null rather than a partial list, so a timed-out poll is told apart from
                // an empty one.
                if (originalTimeoutCount != _dataMonitorTimeoutCount)
                {
                    // If a timeout has occured, discard the current DataMonitor results
                    return null;
                }
                // Reached on success and after failures other than read timeouts, so the counters
                // raised by such a failure are reset here.
                ClearNetworkErrorCounters();
            }
            return rObject;
        }

        /// Set network error counters back to zero
        void ClearNetworkErrorCounters()
        {
            logger.Trace("Command {0} started.", LogHelper.LogMethod());

            ReadTimeoutCount = 0;
            NetworkErrorCount = 0;
            _dataMonitorTimeoutCount = 0;
        }

        // Return a reference to the command context 
        // used by the driver command channel.
        public Context GetContext()
        {
            logger.Trace("Command {0} started.", LogHelper.LogMethod());

            // Returns the live shared context, not a copy.
            return _commandCtx;
        }
        

        //  Method defined by IDisposable Interface
        public void Dispose()
        {
            logger.Trace("Command {0} started.", LogHelper.LogMethod());

            // Closes the connection before the channel reference is dropped; `_good` is then
            // cleared so that any later command starts with `Init`.
            UnregisterIoInterface();
            _commandCtx._ioChannel = null;

            _good = false;

            logger.Debug("Command Dispose() complete ({0}). {1}", _codecInfo.EndpointId, LogHelper.LogLine());
        }

        /// <summary>
        /// Does not call `Init` and finds "PollCalls" regardless of protocol. The result is
        /// normalised to an array. An array of entries is returned as is, a single entry is
        /// wrapped, and an object array keeps only its entries.
        /// </summary>
        public CallStatsEntry[] PollCalls()
        {
            CallStatsEntry[] rCallStatsArray = null;

            object result = null;
            XstCommand pollCmd = _codecDef.FindCommand("PollCalls");
            if (pollCmd != null)
            {
                lock (this)
                {
                    result = pollCmd.Execute(_commandCtx, false);
                }
            }

            if (result != null && result is CallStatsEntry[])
            {
                rCallStatsArray = (CallStatsEntry[]) result;
            }
            else if (result != null && result is CallStatsEntry)
            {
                rCallStatsArray = new CallStatsEntry[] { (CallStatsEntry) result };
            }
            else if (result is object[])
            {
                rCallStatsArray = ((object[]) result).OfType<CallStatsEntry>().ToArray();
            }
            else
            {
                // Null or any other result type gives an empty array, never null.
                rCallStatsArray = new CallStatsEntry[0]; //default to an empty array
            }
            return rCallStatsArray;
            
        }
    }
}
