using NLog;
using Sellano.Common;

namespace Sellano.Codec.AvControl
{
    class AvControllerFactory
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static IAvCommandDispatcher Create(CodecInfo codecInfo)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            // check if we config avController info for this codec, otherwise return Dummy controller
            if (codecInfo.AvControllerInfo != null)
                return new AmxAvController(codecInfo.AvControllerInfo);
            else
                return new DummyAvController();
        }
    }

    /// <summary>
    /// Stands in when no controller is configured. Every command is silently dropped.
    /// </summary>
    class DummyAvController : IAvCommandDispatcher
    {
        public void Dispatch(string srcId, EnumAvCommand cmd)
        {
            // Do nothing
        }
    }
}
