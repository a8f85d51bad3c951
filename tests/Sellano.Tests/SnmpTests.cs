/*
 * Checks the D3 driver's SNMP commands against a local snmpd: names resolved to OIDs and read, a
 * wrong community, and SNMP turned off. Info builds the SNMP parameters from the two fields, so
 * each test changes them before anything that loads the driver.
 */
using Sellano.Codec;
using Sellano.Codec.D3;
using Xunit;

namespace Sellano.Tests
{
    /// <summary>
    /// SNMP commands against the snmpd that stubs/snmp/start-snmpd starts on udp:127.0.0.1:1161
    /// </summary>
    public class SnmpTests : CodecTestBase
    {
        /// <summary>
        /// Info reads these each time it runs, so a value set later affects only drivers built
        /// afterwards.
        /// </summary>
        private string _community = "sellano-ro";
        private bool _enabled = true;

        public SnmpTests() : base("Sellano Room SNMP 5")
        {
        }

        protected override CodecInfo Info()
        {
            var info = base.Info();
            info.snmpParams = new SnmpParams { snmpEnabled = _enabled, version = "v2c", community = _community };
            return info;
        }

        private object Send(string command)
        {
            var result = (object[])Interface<ICodecSnmpDataInterface>().SendSnmpCommand(command);
            // Yields the first value of the reply, or null when the reply is null or empty.
            return result == null || result.Length == 0 ? null : result[0];
        }

        [Fact]
        public void SendSnmpCommandResolvesNamesThroughTheOidDictionary()
        {
            Assert.Equal("codec-standin", Send("SystemName"));
            Assert.Equal("Sellano Room SNMP 5 codec stand-in", Send("SystemDescription"));
            Assert.Equal("av-team@example.test", Send("SystemContact"));

            // a ping command set while the snmp channel, which comes first, is made
            Manager.SetDriverFactoryDefinition(SamplePackage.Replace("<Assert key=\"CameraCount\" value=\"2\" />",
                "<Assert key=\"CameraCount\" value=\"2\" /><Assert key=\"PingCommand\" value=\"xCommand Ping\" />"));
            // A second driver is loaded from the changed package and disposed when the using block
            // ends; its telnet channel must hold the ping command even though the SNMP channel is
            // built first.
            using (var driver = (ID3CodecDriver)Manager.LoadAndInitDriver(Info()))
            {
                Assert.Equal("xCommand Ping", driver.commandChannel[XstCommandChannelProtocol.telnet].PingCommand);
            }
        }

        [Fact]
        public void WrongCommunityGivesTheChannelsTimeout()
        {
            _community = "wrong";
            // A wrong community gets no reply, so the GET for the system name OID times out, the
            // result is null and the channel logs the timeout.
            var errors = LogCapture.Errors("Sellano.Codec.D3.SnmpChannel", () => Assert.Null(Send("SystemName")));
            Assert.Contains(errors, l => l.Contains("Read Timeout: SNMP GET 1.3.6.1.2.1.1.5.0"));
        }

        [Fact]
        public void SnmpDisabledMakesNoChannelAndSkipsProbing()
        {
            _enabled = false;
            // With SNMP off no SNMP channel exists, the command returns null, and a probe over
            // SNMP gives no model instead of throwing.
            Assert.False(((ID3CodecDriver)Driver).commandChannel.ContainsKey(XstCommandChannelProtocol.snmp));
            Assert.Null(Interface<ICodecSnmpDataInterface>().SendSnmpCommand("SystemName"));
            var info = Manager.QueryDevice(new CodecInfo { Host = "127.0.0.1", Protocol = Protocol.SNMP });
            Assert.Null(info.Model);
        }
    }
}
