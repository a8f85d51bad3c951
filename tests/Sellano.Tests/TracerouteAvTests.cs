using System.Linq;
using Sellano.Codec;
using Sellano.Stubs;
using Xunit;

namespace Sellano.Tests
{
    public class TracerouteTests : CodecTestBase
    {
        public TracerouteTests() : base("Sellano Room Trace 1")
        {
        }

        [Fact]
        public void TracerouteToTheFarEndFoundByAlias()
        {
            var traceroute = Interface<ICodecTraceroute>();
            // The far end listens on a second loopback address with the same port, and its driver
            // is loaded with endpoint id 2.
            using (var farEnd = new CodecStandIn("127.0.0.2", Port))
            {
                farEnd.Start();
                using (var farEndDriver = Manager.LoadAndInitDriver(new CodecInfo { Name = "far", Host = "127.0.0.2", EndpointId = 2 }))
                {
                    // The sip: prefix is dropped from the target alias, and the route is a single
                    // hop straight to the far end.
                    var result = traceroute.TracerouteRemoteCaller("sip:sellano@127.0.0.2");
                    Assert.Equal("sellano@127.0.0.2", result.TargetAlias);
                    Assert.Equal("127.0.0.2", result.TargetIP);
                    var hop = Assert.Single(result.Routes);
                    Assert.Equal(1, hop.HopNumber);
                    Assert.Equal("127.0.0.2", hop.IpAddress);

                    // An alias that no endpoint has yields null.
                    Assert.Null(traceroute.TracerouteRemoteCaller("nobody@example.test"));

                    traceroute.StartBackgroundTracerouteCollection("sellano@127.0.0.2");
                    // Background data is looked up both with an upper-case SIP: prefix and without
                    // one, and both lookups find the collection.
                    Assert.True(WaitFor(() => traceroute.GetBackgroundTracerouteData("SIP:sellano@127.0.0.2") != null));
                    Assert.Equal("127.0.0.2", traceroute.GetBackgroundTracerouteData("sellano@127.0.0.2").TargetIP);
                }
            }
        }
    }

    public class AvControllerTests : CodecTestBase
    {
        [Fact]
        public void SendAvCommandReachesTheAmxController()
        {
            using (var amx = new AmxStandIn("127.0.0.1", 50024))
            {
                amx.Start();
                // Sent before any controller is configured; the count of ten below shows it never
                // reaches the AMX listener.
                Interface<ICodecControlInterface>().SendAvCommand("1", EnumAvCommand.AVCommandOn);
                Driver.CodecInfo.AvControllerInfo = new AvControllerInfo { Type = "AMX", Host = "127.0.0.1", Port = 50024 };
                for (int i = 0; i < 5; i++)
                {
                    Interface<ICodecControlInterface>().SendAvCommand("2", EnumAvCommand.AVCommandDocCamZoomInPress);
                    Interface<ICodecControlInterface>().SendAvCommand("2", EnumAvCommand.AVCommandDocCamZoomInRelease);
                }
                Assert.True(WaitFor(() => amx.Received.Count == 10));
                // Each press and each release becomes one AMX line, received in send order.
                Assert.Equal(Enumerable.Repeat(new[] { "vcontrol.source<2>.zoom.in.press;", "vcontrol.source<2>.zoom.in.release;" }, 5)
                    .SelectMany(pair => pair), amx.Received);
            }
        }
    }
}
