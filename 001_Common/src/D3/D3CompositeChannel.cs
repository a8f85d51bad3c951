/*
 * Builds a pair of D3IOChannel objects, a primary and a secondary, from one set of connection
 * settings. Neither is initialized here, so InitChannel must still be called before either carries
 * traffic.
 */
namespace Sellano.Codec.D3
{
    using NLog;

    internal class D3CompositeChannel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private D3IOChannel _primary;
        private D3IOChannel _secondary;
        
        public D3CompositeChannel(string codecHost, int codecPort, string codecUsername, string codecPassword, XstConnectionProtocol codecProtocol, bool combinedIO, int channelTimeOut, SnmpParams snmpParams)
        {
            logger.Trace("D3CompositeChannel starting...");

            this._primary = new D3IOChannel(codecHost, codecPort, codecUsername, codecPassword, codecProtocol, combinedIO, channelTimeOut, snmpParams);
            // With combinedIO set, the secondary is the very same instance as the primary rather
            // than a second connection.
            this._secondary = this._primary;

            if (!combinedIO)
            {
                this._secondary = new D3IOChannel(codecHost, codecPort, codecUsername, codecPassword, codecProtocol, combinedIO, channelTimeOut, snmpParams);
            }
        }
    }
}
