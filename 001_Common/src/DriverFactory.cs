namespace Sellano.Codec
{
    using NLog;
    using Sellano.Codec.D3;
    using Sellano.Common;

    /// <summary>
    /// Probes codecs and creates their drivers from a driver package definition
    /// </summary>
    public class DriverFactory
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly object instanceLock = new object();
        private static DriverFactory _instance;

        private D3DriverFactory _d3DriverFactory;

        /// <summary>
        /// The driver package XML that the instance is made from on first use
        /// </summary>
        public static string InitialDriverFactoryDefinition { get; set; }

        public static DriverFactory Instance
        {
            get
            {
                // Creation and Init both happen inside the lock, so concurrent first callers get
                // one factory. InitialDriverFactoryDefinition must be set before first access;
                // later changes are not picked up.
                lock (instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new DriverFactory();
                        _instance.Init(InitialDriverFactoryDefinition);
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Loads a driver package definition
        /// </summary>
        public void Init(string definition)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Calling Init again replaces the loaded definition for all later Query and Load
            // calls.
            _d3DriverFactory = new D3DriverFactory(definition);
        }

        /// <summary>
        /// Probes the codec and records its model, firmware, driver qualification and driver id
        /// </summary>
        public CodecInfo Query(CodecInfo codecInfo)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            codecInfo = _d3DriverFactory.TryProbing(codecInfo);
            // The driver id comes from the factory's series after probing and overwrites any value
            // the caller set.
            codecInfo.driverID = _d3DriverFactory.SeriesId;
            return codecInfo;
        }

        /// <summary>
        /// Creates the driver for a probed codec
        /// </summary>
        public ICodecDriver Load(CodecInfo codecInfo)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            return _d3DriverFactory.LoadDriver(codecInfo);
        }
    }
}
