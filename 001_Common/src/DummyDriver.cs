namespace Sellano.Codec
{
    using System.IO;

    using NLog;

    /// <summary>
    /// The purpose is to simply create a driver object to talk to.
    /// </summary>
    internal class DummyDriver : DriverBase
    {
        #region Static-related

        /// <summary>
        /// The NLog logger instance.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Construction-related

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyDriver"/> class.
        /// </summary>
        public DummyDriver()
            : base(null)
        {
            // This is the only interface registered. Every command sent through it just goes to
            // the trace log.
            AddInterface<ICodecRawInterface>(new DummyRawInterface());
        }
        #endregion

        #region Overridden-related

        protected override void Init()
        {
        }
        #endregion

        #region Inner-classes-related

        private class DummyRawInterface : ICodecRawInterface
        {
            public ICodecDriver Parent { get; set; }

            public void SendCommand(string cmd, params string[] args)
            {
                SendCommand(null, cmd, args);
            }

            /// <summary>
            /// The callback is never invoked, and args are not logged.
            /// </summary>
            public void SendCommand(CallbackDelegate del, string cmd, params string[] args)
            {
                DummyDriver.logger.Trace(cmd);
            }

            public StreamReader SendCommandSync(string cmd, params string[] args)
            {
                // Always returns null, so callers must handle a missing reader.
                lock (this)
                {
                    SendCommand(null, cmd, args);
                    return null;
                }
            }
        }
        #endregion
    }
}
