/*
 * Satisfies the call-log interface without data: GetCallLog logs, then invokes the callback
 * synchronously with an empty CallLog, so the callback must not be null.
 */
namespace Sellano.Codec.D3
{
    using NLog;
    using Sellano.Common;

    class D3CodecCallLogInterface : ICodecCallLogInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ICodecDriver Parent { get; set; }

        public void GetCallLog(GenericCallback<CallLog> callback)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: callback: (empty - " + (callback == null) + ")";
            logger.Trace(msg);
            callback(new CallLog());
        }
    }
}
