/*
 * Satisfies the codec key-control contract for D3 codecs without supporting it: press, release and
 * click each log the call and throw NotImplementedException.
 */
using System;
using NLog;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class D3CodecKeyControlInterface : ICodecKeyControlInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept for the interface, but no method here reads it.
        /// </summary>
        public ICodecDriver Parent { get; set; }

        public void KeyPress(string key)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void KeyRelease(string key)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void KeyClick(string key)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
    }
}
