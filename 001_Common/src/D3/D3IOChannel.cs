/*
 * Wraps one transport to a codec behind ID3CodecIOInterface. The constructor only stores
 * connection settings. InitChannel builds the concrete SSH, combined SSH, Telnet, SNMP or
 * HTTP-REST channel and stores it in _ioInterface, and almost every other member forwards to that
 * channel. Because of this, members other than HasChannelIoInterface, the TimeOutValue and
 * TimeoutCalibration getters and ioClose need InitChannel to have run first. Calling InitChannel
 * again replaces the inner channel, and a feedback split registered earlier is carried over to a
 * new combined SSH channel.
 */
namespace Sellano.Codec.D3
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using NLog;
    using Sellano.Codec.D3.IO;

    [Serializable]
    public class D3IOChannel : ID3CodecIOInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly string _codecHost;
        private readonly int _codecPort;
        private readonly string _codecUsername;
        private readonly string _codecPassword;
        private readonly XstConnectionProtocol _codecProtocol;
        private readonly bool _combinedIO;
        private readonly int _channelTimeOut;
        private readonly SnmpParams _snmpParams;
        /// <summary>
        /// Null until InitChannel runs, and replaced by each later InitChannel call.
        /// </summary>
        private ID3CodecIOInterface _ioInterface;
        /// <summary>
        /// Last string passed to RegisterFeedbackSplit, or null if there was none; only
        /// InitChannel's combined SSH branch reads it.
        /// </summary>
        private string _feedbackSplit;

        /// <summary>
        /// Lets callers such as the feedback channel check for an inner channel before using
        /// members that dereference it.
        /// </summary>
        public bool HasChannelIoInterface
        {
            get
            {
                return _ioInterface != null;
            }
        }

        public D3IOChannel(string codecHost, int codecPort, string codecUsername, string codecPassword, XstConnectionProtocol codecProtocol, bool combinedIO, int channelTimeOut, SnmpParams snmpParams)
        {
            logger.Trace("D3IOChannel starting...");
            this._codecHost = codecHost;
            this._codecPort = codecPort;
            this._codecUsername = codecUsername;
            this._codecPassword = codecPassword;
            this._codecProtocol = codecProtocol;
            this._combinedIO = combinedIO;
            this._channelTimeOut = channelTimeOut;
            this._snmpParams = snmpParams;
        }

        public void InitChannel(string channelDescription)
        {
            logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
            // Combined SSH is chosen only when combinedIO is set. SSH without combinedIO gets a
            // plain SshChannel, and combinedIO has no effect on the other protocols.
            if (this._codecProtocol == XstConnectionProtocol.ssh && _combinedIO)
            {
                var sshChannel = new SshCombinedChannel(this._codecHost, this._codecPort, this._codecUsername, this._codecPassword, channelDescription);
                // The caller's description is joined directly onto "D3 SSH" with no separator;
                // Telnet, SNMP and HTTP-REST get fixed descriptions instead.
                sshChannel.ChannelDescription = channelDescription + "D3 SSH";
                if (_feedbackSplit != null)
                {
                    // a re-initialized combined channel keeps routing the feedback registered on this channel
                    sshChannel.RegisterFeedbackSplit(_feedbackSplit);
                }
                this._ioInterface = sshChannel;
            }
            else if (this._codecProtocol == XstConnectionProtocol.ssh)
            {
                var sshChannel = new SshChannel(this._codecHost, this._codecPort, this._codecUsername, this._codecPassword, channelDescription);
                sshChannel.ChannelDescription = channelDescription + "D3 SSH";
                this._ioInterface = sshChannel;
            }
            else if (this._codecProtocol == XstConnectionProtocol.telnet)
            {
                var telnetChannel = new TelnetChannel(this._codecHost, this._codecPort, this._codecUsername, this._codecPassword);
                telnetChannel.readTimeout = 2000;
                telnetChannel.channelDescription = "D3 telnet";
                this._ioInterface = telnetChannel;
            }
            else if (this._codecProtocol == XstConnectionProtocol.snmp)
            {
                var snmpChannel = new SnmpChannel(this._codecHost, this._codecPort, this._snmpParams);
                snmpChannel.ChannelDescription = "D3 SNMP";
                this._ioInterface = snmpChannel;
            }
            else if (this._codecProtocol == XstConnectionProtocol.httprest)
            {
                // Port 0 falls back to 443. Ports 80 and 8080 select http and any other port
                // selects https, so 0 gives https on 443, 8080 gives http and 8443 gives https.
                var port = this._codecPort == 0 ? 443 : Convert.ToInt32(this._codecPort);
                var scheme = port == 80 || port == 8080 ? "http" : "https";
                var httpClientChannel = new HttpRestChannel(this._codecHost, port, scheme, this._codecUsername, this._codecPassword);
                httpClientChannel.ChannelDescription = "D3 HTTP-REST";
                this._ioInterface = httpClientChannel;
            }
            else
            {
                // Reached for any protocol value not handled above; in that case _ioInterface
                // keeps whatever it held before.
                throw new Exception("Unable to allocate io channel, unknown protocol spcified.");
            }
            // Pauses before configuring the new channel, then applies the stored timeout to it.
            Thread.Sleep(500);
            this._ioInterface.TimeOutValue = this._channelTimeOut;
            // SNMP is skipped. Every other protocol reads once and discards the result, then
            // flushes, before any caller's command is sent.
            if (this._codecProtocol != XstConnectionProtocol.snmp)
            {
                this._ioInterface.ioRead();
                this._ioInterface.ioFlush();
            }
        }

        public XstConnectionProtocol CodecProtocol
        {
            get { return this._codecProtocol; }
        }

        /// <summary>
        /// ChannelId, ChannelDescription and the other plain pass-through members below dereference
        /// _ioInterface directly, so they need InitChannel to have run first.
        /// </summary>
        public long ChannelId
        {
            get
            {
                return this._ioInterface.ChannelId;
            }
            set
            {
                this._ioInterface.ChannelId = value;
            }
        }

        public string GetConnectionInfo()
        {
            logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
            return _ioInterface.GetConnectionInfo();
        }

        public string ChannelDescription
        {
            get
            {
                return this._ioInterface.ChannelDescription;
            }
            set
            {
                this._ioInterface.ChannelDescription = value;
            }
        }

        public int TimeOutValue
        {
            get
            {
                if (_ioInterface != null)
                {
                    return _ioInterface.TimeOutValue;
                }

                // Before InitChannel the getter reports 2000 ms, but that value is not stored
                // anywhere.
                return 2000;
            }
            set
            {
                // While calibration is on, only increases are applied. With a current value of
                // 3000, setting 2500 is ignored and setting 3500 is applied. TimeoutCalibration
                // reads false when there is no inner channel, so this comparison is never reached
                // with a null _ioInterface.
                if (TimeoutCalibration && value < _ioInterface.TimeOutValue)
                {
                    // calibrator may disagree
                    return;
                }
                // With no inner channel the value is dropped; it is not kept for a later
                // InitChannel, which uses the constructor's timeout.
                if (_ioInterface != null)
                {
                    _ioInterface.TimeOutValue = value;
                }
            }
        }

        public bool TimeoutCalibration
        {
            get
            {
                // Reads as false before InitChannel, but the setter needs an inner channel to
                // exist.
                if (_ioInterface == null)
                    return false;
                return _ioInterface.TimeoutCalibration;
            }
            set
            {
                _ioInterface.TimeoutCalibration = value;
            }
        }

        public int TimeoutDeviationAmount
        {
            get
            {
                return _ioInterface.TimeoutDeviationAmount;
            }
            set
            {
                _ioInterface.TimeoutDeviationAmount = value;
            }
        }

        public int TimeoutDeviationPercent
        {
            get
            {
                return _ioInterface.TimeoutDeviationPercent;
            }
            set
            {
                _ioInterface.TimeoutDeviationPercent = value;
            }
        }

        public int ChannelFailureRate
        {
            get
            {
                return _ioInterface.ChannelFailureRate;
            }
            set
            {
                _ioInterface.ChannelFailureRate = value;
            }
        }

        public void ioWrite(string command)
        {
            logger.Trace("{0} started. Parameters: command: ({1})", Sellano.Common.LogHelper.LogMethod(),
                command
                );
            this._ioInterface.ioWrite(command);
        }

        public string ioRead()
        {
            logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
            return this._ioInterface.ioRead();
        }

        public string ioRead(string endOfData)
        {
            logger.Trace("{0} started. Parameters: endOfData: ({1})", Sellano.Common.LogHelper.LogMethod(),
                endOfData
                );
            return this._ioInterface.ioRead(endOfData);
        }

        public string ioWriteSync(string cmd)
        {
            // Serializes synchronous request/response exchanges from several threads on the
            // current inner channel. The lock object changes whenever InitChannel installs a new
            // channel.
            lock(_ioInterface)
            {
                logger.Trace("{0} started. Parameters: cmd: ({1})", Sellano.Common.LogHelper.LogMethod(),
                    cmd
                    );
                return this._ioInterface.ioWriteSync(cmd);
            }
        }

        public void ioFlush()
        {
            logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
            this._ioInterface.ioFlush();
        }

        public void ioClose()
        {
            logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
            // Does nothing when InitChannel has never run.
            if (this._ioInterface != null)
            {
                this._ioInterface.ioClose();
            }
        }

        public List<string> EndOfDataMarkers
        {
            get
            {
                logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
                // Forwards the inner channel's list; D3PollingFeedbackChannel adds its own markers
                // to what this returns.
                return this._ioInterface.EndOfDataMarkers;
            }
        }

        public void RegisterFeedbackSplit(string splitStr)
        {
            logger.Trace("{0} started. Parameters: splitStr: ({1})", Sellano.Common.LogHelper.LogMethod(),
                splitStr
                );
            // Stored before forwarding, so a later InitChannel that builds a combined SSH channel
            // can register the split again.
            this._feedbackSplit = splitStr;
            this._ioInterface.RegisterFeedbackSplit(splitStr);
        }

        public System.EventHandler OnError
        {
            get
            {
                return this._ioInterface.OnError;
            }
            set
            {
                // Handlers attach to the current inner channel. After InitChannel replaces that
                // channel they must be attached again, as D3PollingFeedbackChannel does in
                // RegisterIoInterface.
                this._ioInterface.OnError = value;
            }
        }

        public System.EventHandler OnConnectionEstablished
        {
            get
            {
                return this._ioInterface.OnConnectionEstablished;
            }
            set
            {
                this._ioInterface.OnConnectionEstablished = value;
            }
        }

        public System.EventHandler OnInit
        {
            get
            {
                return this._ioInterface.OnInit;
            }
            set
            {
                this._ioInterface.OnInit = value;
            }
        }

        public InputHandler OnInput
        {
            get
            {
                return this._ioInterface.OnInput;
            }
            set
            {
                this._ioInterface.OnInput = value;
            }
        }
    }
}
