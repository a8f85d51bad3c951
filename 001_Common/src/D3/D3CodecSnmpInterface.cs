/*
 * Sends SNMP queries for a D3 codec. A logical command name is resolved to its SNMP text through
 * the parent driver's definition and run on the driver's SNMP channel.
 */
namespace Sellano.Codec.D3
{
    using Sellano.Codec;
    using Sellano.Common;
    using NLog;

    class D3CodecSnmpInterface : ICodecSnmpDataInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ICodecDriver Parent { get; set; }

        public object SendSnmpCommand(string command)
        {
            logger.Trace(LogHelper.LogMethod() + " started.");
            object result = null;

            IXstCodec def = ((D3CodecDriver)Parent).DriverDefinition;
            XstCommand cmd = def.FindCommand(command, XstCommandChannelProtocol.snmp);
            // Null is returned when the command is unknown, when it has no SNMP text, or when the
            // driver has no SNMP channel.
            if (cmd != null && cmd.cmd != null && ((D3CodecDriver)Parent).commandChannel.ContainsKey(XstCommandChannelProtocol.snmp))
            {
                result = ((D3CodecDriver)Parent).commandChannel[XstCommandChannelProtocol.snmp].ExecCommand(cmd.cmd);
            }
            return result;
        }
    }
}
