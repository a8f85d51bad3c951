/*
 * Runs the D3 driver's HTTP-REST channel against the StandIn web interface, with credentials from
 * Info that match the ones the web server is started with. Each test starts the web server itself,
 * then reads a status value or call statistics; the last test changes the server's password to
 * reach the failure path.
 */
using System.Linq;
using Sellano.Codec;
using Sellano.Codec.D3;
using Xunit;

namespace Sellano.Tests
{
    /// <summary>
    /// A driver over HTTP-REST against the stand-in's web interface on 127.0.0.1:8080
    /// </summary>
    public class HttpRestTests : CodecTestBase
    {
        public HttpRestTests() : base("Sellano Web 20")
        {
        }

        private void StartWeb()
        {
            // The user and password here must match the ones Info supplies, or requests are
            // refused.
            StandIn.StartHttp(8080, "admin", "web-pass");
        }

        protected override CodecInfo Info()
        {
            var info = base.Info();
            info.UserName = "admin";
            info.Password = "web-pass";
            return info;
        }

        private ICodecDataMonitorInterface Monitor()
        {
            var monitor = Interface<ICodecDataMonitorInterface>();
            // Switched to HTTP-REST before any request so the statistics come from the web
            // interface.
            monitor.ConnectionProtocol = XstCommandChannelProtocol.httprest;
            return monitor;
        }


        [Fact]
        public void GetCommandFillsDriverVariable()
        {
            StartWeb();
            StandIn.Volume = 64;
            var driver = (D3CodecDriver)Driver;
            Assert.Equal("Sellano Web 20", driver.CodecInfo.ProductId);
            // GetVolume goes out as a GET on the status path, and its reply is stored in the
            // driver variable Volume.
            driver.commandChannel[XstCommandChannelProtocol.httprest].ExecCommand("GetVolume");
            Assert.Equal("64", driver.driverContext.QueryVariable("Volume"));
            Assert.Contains("GET /status/Audio/Volume", StandIn.Received);
        }

        [Fact]
        public void DataMonitorReadsCallStatisticsFromTheWebInterface()
        {
            StartWeb();
            var call = StandIn.IncomingCall("1234");
            call.Channels["RxVideo"].BitRate = 1500000;
            call.Channels["RxVideo"].Lost = 9;
            call.Channels["TxVideo"].Packets = 4321;

            var result = (Call)Monitor().RequestData(0, call.Id);
            Assert.Equal(call.Id.ToString(), result.id);
            Assert.Equal(1500000, result.RxVideo.BitRate);
            Assert.Equal(9, result.RxVideo.PacketsLost);
            Assert.Equal(4321, result.TxVideo.PacketsSent);
            Assert.Equal("G722", result.RxAudio.Codec);
            // The signout request shows the web session is closed after the statistics are read.
            Assert.Contains("GET /web/signin/signout", StandIn.Received);
        }

        [Fact]
        public void ChangedWebPasswordGivesNoStatisticsAndLogsTheError()
        {
            StartWeb();
            var monitor = Monitor();
            // Changing the password after the monitor exists makes the next request unauthorized;
            // RequestData then returns null and logs the response code.
            StandIn.WebPassword = "changed";
            var errors = LogCapture.Errors("Sellano.Codec.CiscoCEDataMonitorMessage",
                () => Assert.Null(monitor.RequestData(0, StandIn.IncomingCall("1234").Id)));
            Assert.Contains(errors, l => l.Contains("Response code Unauthorized"));
        }
    }
}
