using NLog;
using Sellano.Common;

namespace Sellano.Codec.AvControl
{
    internal abstract class AvControllerBase : IAvCommandDispatcher
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Indexed by (int)EnumAvCommand, so entries must stay in the enum's order. {0} takes the
        /// source id. A command value past the last entry throws IndexOutOfRangeException.
        /// </summary>
        static readonly string[] AvCommandMap =
        {
			"vcontrol.system.power.on;",	//System Power On
			"vcontrol.system.power.off;",  //System Power Off
			"vcontrol.source<{0}>.zoom.in.press;",  //Zoom In press hold
			"vcontrol.source<{0}>.zoom.in.release;",  //Zoom In release
			"vcontrol.source<{0}>.zoom.out.press;",	//Zoom Out press and hold
			"vcontrol.source<{0}>.zoom.out.release;",	//Zoom Out release
			
			"vcontrol.source<{0}>.play.press;",  //Play press
			"vcontrol.source<{0}>.stop.press;",  //Stop press
			"vcontrol.source<{0}>.back.press;",  //Back press
			"vcontrol.source<{0}>.forward.press;",  //Forward press
			"vcontrol.source<{0}>.pause.press;"  //Pause press
        };

        public abstract void SendCommand(string cmd);

        private string GetCommandString(string srcId, EnumAvCommand cmd)
        {
            logger.Trace("{0} started. Parameters: srcId: ({1}), cmd: ({2})", LogHelper.LogMethod(), srcId, cmd);
            // Entries without {0} ignore srcId. For example, zoom in press with srcId "2" gives
            // "vcontrol.source<2>.zoom.in.press;".
            return string.Format(AvCommandMap[(int)cmd], srcId);
        }

        public void Dispatch(string srcId, EnumAvCommand cmd)
        {
            logger.Trace("{0} started. Parameters: srcId: ({1}), cmd: ({2})", LogHelper.LogMethod(), srcId, cmd);
            SendCommand(GetCommandString(srcId, cmd));
        }
    }
}
