/*
 * Wraps the DriverFactory singleton to resolve, load and start codec drivers. The constructor
 * registers a process-wide TLS certificate check and passes the initial definition to the factory
 * before taking its instance. LoadAndInitDriver calls LoadDriver, which runs QueryDevice to get an
 * updated CodecInfo, asks the factory to load a driver for it, and then opens that driver's
 * connection. The last-applied definition lives in a static field shared by every manager. Dispose
 * only drops the factory reference.
 */
namespace Sellano.Codec
{
    using System;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using NLog;

    using Sellano.Common;

    /// <summary>
    /// Provides the interface for all codec driver-related activities.
    /// </summary>
    public class CodecDriverManager : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodecDriverManager"/> class.
        /// </summary>
        /// <param name="initialDriverFactoryDefinition"></param>
        public CodecDriverManager(string initialDriverFactoryDefinition)
        {
            logger.Trace("CodecDriverManager starting.... Parameters: initialDriverFactoryDefinition: ({0})", initialDriverFactoryDefinition);

            // ServicePointManager is global, so each construction adds another handler covering
            // all HTTPS requests in the process; this handler accepts a certificate only when
            // there are no policy errors.
            ServicePointManager.ServerCertificateValidationCallback +=
                delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                          {
                              return sslPolicyErrors == SslPolicyErrors.None;
                          };

            DriverFactory.InitialDriverFactoryDefinition = initialDriverFactoryDefinition;
            _driverFactory = DriverFactory.Instance;
        }

        /// <summary>
        /// passes driver definition to driver factory
        /// </summary>
        /// <param name="driverDefinition"></param>
        public void SetDriverFactoryDefinition(string driverDefinition)
        {
            // The comparison is against the static field, so a definition already applied by any
            // manager is not applied again. The constructor's initial definition is not recorded
            // there, so the first call with that same non-empty string still re-initializes the
            // factory.
            if (!string.Equals(_driverFactoryDefinition, driverDefinition))
            {
                _driverFactoryDefinition = driverDefinition;
                _driverFactory.Init(driverDefinition);
            }
        }

        public CodecInfo QueryDevice(CodecInfo codecInfo)
        {
            logger.Trace("{0} started. Parameters: codecInfo: (empty - {1})", LogHelper.LogMethod("QueryDevice"), codecInfo == null);

            try
            {
                return _driverFactory.Query(codecInfo);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to QueryDevice.");
                // What callers receive is a plain Exception carrying the original message and
                // inner exception, so the original type and stack trace survive only in the logged
                // error.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// codecInfo is replaced by whatever the factory's Query returns, and that result is what
        /// Load receives.
        /// </summary>
        public ICodecDriver LoadDriver(CodecInfo codecInfo)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("LoadDriver"));
            
            // determine driver id and qualification for codec
            codecInfo = QueryDevice(codecInfo);

            if(_driverFactory == null)
                throw new InvalidOperationException("DriverFactory is null for codec driver ID " + codecInfo.driverID);

            return _driverFactory.Load(codecInfo);
        }

        public ICodecDriver LoadAndInitDriver(CodecInfo codecInfo)
        {
            logger.Trace("{0} started. Parameters: codecInfo: (empty - {1})", LogHelper.LogMethod("LoadAndInitDriver"), codecInfo == null);
            var drv = LoadDriver(codecInfo);
            // If opening the connection fails, the half-built driver is disposed and the original
            // exception is rethrown with its stack intact. A failure while disposing is only
            // logged, with endpoint 0 when codecInfo is null.
            try
            {
                drv.InitializeConnection();
            }
            catch
            {
                try
                {
                    drv.Dispose();
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error while disposing codec driver for endpoint {0}.", codecInfo == null ? 0 : codecInfo.EndpointId);
                }
                throw;
            }
            return drv;
        }

        #region IDisposable-related

        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("Dispose"));

            // Only the reference is cleared; the shared factory singleton itself is not disposed.
            _driverFactory = null;
        }
        #endregion

        #region Private-static-related

        /// <summary>
        /// The NLog logger instance.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
                
        /// <summary>
        /// used to store the driver factory definition
        /// </summary>
        static string _driverFactoryDefinition = "";
        #endregion

        #region Private-non-static-related

        private DriverFactory _driverFactory;
        #endregion
    }
}
