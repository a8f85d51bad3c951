using System.Collections.Generic;
using System.Linq;
using Sellano.Codec;
using Sellano.Codec.D3;
using Sellano.Stubs;
using Xunit;

namespace Sellano.Tests
{
    public class CallFeedbackTests : CodecTestBase
    {
        private StandInCall OnlyCall()
        {
            Assert.True(WaitFor(() => StandIn.CallsSnapshot().Count == 1));
            return StandIn.CallsSnapshot()[0];
        }

        [Fact]
        public void CallControlChangesTheCodecState()
        {
            var calls = Interface<ICodecCallInterface>();
            calls.Dial("1234", null, null);
            var call = OnlyCall();
            Assert.Equal("1234", call.Number);
            calls.CallEnd(call.Id.ToString());
            Assert.Empty(StandIn.CallsSnapshot());

            calls.DialAudio("555", CallProtocol.Sip);
            calls.CallCancel(OnlyCall().Id.ToString());
            Assert.Empty(StandIn.CallsSnapshot());

            var incoming = StandIn.IncomingCall("777");
            calls.CallAccept(incoming.Id.ToString());
            Assert.Equal("Connected", incoming.Status);
            calls.DisconnectAll();
            Assert.Empty(StandIn.CallsSnapshot());
            calls.CallReject(StandIn.IncomingCall("888").Id.ToString());
            Assert.Empty(StandIn.CallsSnapshot());

            calls.SetAudioMute(true);
            Assert.True(StandIn.Mute);
            calls.SetVolume(35);
            Assert.Equal(35, StandIn.Volume);
            calls.StartPresentation(3);
            Assert.Equal("Sending", StandIn.Presentation);
            Assert.Equal(3, StandIn.PresentationConnector);
            calls.StopPresentation();
            Assert.Equal("Off", StandIn.Presentation);
            calls.StartPresentation();
            Assert.Equal(1, StandIn.PresentationConnector);
        }

        [Fact]
        public void BasicInterfaceEventsFireFromFeedback()
        {
            // Every basic event is recorded as a "kind value" string, so the checks below only
            // test membership and not order.
            var basic = Interface<ICodecBasicInterface>();
            var events = new List<string>();
            basic.OnOutgoingCallRinging += c => events.Add("ringing " + c.RemoteNumberStr);
            basic.OnOutgoingCallEstablished += c => events.Add("established " + c.RemoteNumberStr);
            basic.OnIncomingCall += c => events.Add("incoming " + c.RemoteNumberStr);
            basic.OnExistingCall += c => events.Add("existing " + c.RemoteNumberStr);
            basic.OnCallEnded += c => events.Add("ended " + c.RemoteNumberStr);
            basic.OnMicMuteChange += m => events.Add("mute " + m);
            basic.OnSelfViewChange += s => events.Add("selfview " + s);
            basic.OnVolumeChange += v => events.Add("volume " + v);
            basic.OnPresentationChange += p => events.Add("presentation " + p);

            basic.Dial("1234");
            // Only the established event is waited for; ringing for the same number is expected to
            // have been raised by then, so it is checked without waiting.
            Assert.True(WaitFor(() => events.Contains("established 1234")));
            Assert.Contains("ringing 1234", events);
            var incoming = StandIn.IncomingCall("777");
            Assert.True(WaitFor(() => events.Contains("incoming 777")));
            basic.CallAccept(incoming.Id.ToString());
            // Accepting the incoming call must be reported through OnExistingCall for that number.
            Assert.True(WaitFor(() => events.Contains("existing 777")));
            basic.DisconnectAll();
            // DisconnectAll ends both the dialled and the accepted call, so one ended event per
            // number is expected.
            Assert.True(WaitFor(() => events.Contains("ended 1234") && events.Contains("ended 777")));

            basic.SetAudioMute(true);
            basic.SetSelfview(true);
            basic.SetVolume(42);
            basic.StartPresentation();
            Assert.True(WaitFor(() => events.Contains("mute True") && events.Contains("selfview True")
                && events.Contains("volume 42") && events.Contains("presentation Sending")));
        }

        [Fact]
        public void NotificationsForceFeedbackAndReset()
        {
            // Covers sign-in and video info notifications, forced volume feedback, a call list
            // reset, and then two connection losses on the same command channel.
            var notifications = Interface<ICodecNotificationInterface>();
            var signIn = new List<bool>();
            var volumes = new List<int>();
            var callLists = new List<List<CallStatsEntry>>();
            VideoInfo videoInfo = null;
            notifications.OnSignInChange += signIn.Add;
            notifications.OnVolumeChange += volumes.Add;
            notifications.OnCallChange += callLists.Add;
            notifications.OnVideoInfoChange += v => videoInfo = v;

            StandIn.SignIn(false);
            Assert.True(WaitFor(() => signIn.Contains(false)));
            // Changing the main video source through the config interface is expected to lead to a
            // video info notification.
            Interface<ICodecConfigInterface>().SetMainVideoSource("2");
            Assert.True(WaitFor(() => videoInfo != null));

            StandIn.Volume = 61;
            notifications.ForceFeedback();
            Assert.True(WaitFor(() => volumes.Contains(61)));

            Interface<ICodecCallInterface>().Dial("1234", null, null);
            Assert.True(WaitFor(() => callLists.Any(l => l.Any(c => c.Status == eCallStatus.eCallConnected))));
            // Earlier call lists are cleared so that only lists raised after
            // ResetEndpointCallsState count; the reset must report a list holding just the one
            // dialled call.
            callLists.Clear();
            notifications.ResetEndpointCallsState();
            Assert.True(WaitFor(() => callLists.Any(l => l.Count == 1 && l[0].RemoteNumberStr == "1234")));

            // the codec closes the connection, comes back, and closes it again: each loss is notified
            var channel = ((ID3CodecDriver)Driver).commandChannel[XstCommandChannelProtocol.telnet];
            // The notification handler may run on another thread, so every access to lost is
            // locked; the sender recorded must be the telnet command channel object itself.
            var lost = new List<object>();
            ((DriverBase)Driver).OnNotification += (s, e) => { if (e.Type == NotificationType.ConnectionLost) { lock (lost) { lost.Add(s); } } };
            StandIn.Dispose();
            Assert.True(WaitFor(() => { lock (lost) { return lost.Contains(channel); } }));
            using (var back = new CodecStandIn("127.0.0.1", Port, "Sellano Room 55"))
            {
                back.Start();
                System.Threading.Thread.Sleep(2100);
                channel.ExecCommand("Ping");
                lock (lost)
                {
                    lost.Clear();
                }
                back.Dispose();
                Assert.True(WaitFor(() => { lock (lost) { return lost.Contains(channel); } }));
            }
        }

        [Fact]
        public void RawCommandsReturnQualifierResults()
        {
            // Uses the telnet command channel directly, bypassing the interfaces. ExecCommand
            // returns results as object: GetCalls gives an object array, and an unknown command
            // gives null.
            var channel = ((ID3CodecDriver)Driver).commandChannel[XstCommandChannelProtocol.telnet];
            channel.ExecCommand("Dial", "2468");
            Assert.True(WaitFor(() => StandIn.CallsSnapshot().Any(c => c.Status == "Connected")));
            var result = (object[])channel.ExecCommand("GetCalls");
            // Exactly one entry is expected because only one call was dialled.
            var call = Assert.IsType<CallStatsEntry>(Assert.Single(result));
            Assert.Equal("2468", call.RemoteNumberStr);
            Assert.Equal(eCallStatus.eCallConnected, call.Status);
            Assert.Null(channel.ExecCommand("NoSuchCommand"));
        }

        [Fact]
        public void DialWithEmptyNumberMakesNoCall()
        {
            Interface<ICodecCallInterface>().Dial("", null, null);
            Assert.Contains("xCommand Dial Number:", StandIn.Received);
            Assert.Empty(StandIn.CallsSnapshot());
        }
    }

    public class PollingFeedbackTests : CodecTestBase
    {
        public PollingFeedbackTests() : base("Sellano Board 10")
        {
        }

        [Fact]
        public void RegisteredListenerReceivesPolledValues()
        {
            var polled = new List<string>();
            var volumes = new List<int>();
            var feedback = Interface<ICodecFeedbackInterface>();
            Interface<ICodecNotificationInterface>().OnVolumeChange += volumes.Add;
            // The callback receives the raw response for the status path as an object, cast to
            // string here; it runs off the test thread, hence the lock.
            feedback.Register("xStatus Audio Volume", o => { lock (polled) { polled.Add((string)o); } });
            Assert.True(WaitFor(() => volumes.Contains(50)));

            StandIn.Volume = 70;
            Assert.True(WaitFor(() => volumes.Contains(70)));
            lock (polled)
            {
                Assert.Contains(polled, p => p.Contains("*s Audio Volume: 70"));
            }

            // After Pause, the volume is changed only after a 1.5 s sleep, and 20 must still be
            // missing 2.5 s later; after Resume it must arrive within the WaitFor limit.
            feedback.Pause();
            System.Threading.Thread.Sleep(1500);
            StandIn.Volume = 20;
            System.Threading.Thread.Sleep(2500);
            Assert.DoesNotContain(20, volumes);
            feedback.Resume();
            Assert.True(WaitFor(() => volumes.Contains(20)));
        }
    }
}
