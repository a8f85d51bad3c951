/*
 * Exercises the control, preset, directory, configuration, details, call-log and data-monitor
 * interfaces of a driver loaded by CodecTestBase, checking each call's effect on the StandIn
 * object that plays the endpoint. Tests get interfaces through Interface<T>() and read back
 * StandIn fields, so each assertion ties one driver call to one state change on that object. Calls
 * that need a live call first go through ConnectedCall, which dials and waits for the connection.
 * A second class checks a model on which a camera move must repeat until it is stopped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sellano.Codec;
using Sellano.Codec.D3;
using Xunit;

namespace Sellano.Tests
{
    public class ControlConfigMonitorTests : CodecTestBase
    {
        /// <summary>
        /// The driver's telnet command channel, which the details interface takes as an argument.
        /// </summary>
        private ID3CommandChannel Channel
        {
            get { return ((ID3CodecDriver)Driver).commandChannel[XstCommandChannelProtocol.telnet]; }
        }

        /// <summary>
        /// Dials 1234 and blocks until the StandIn lists a Connected call, then returns the id of
        /// the first call in its snapshot; that is the new call only while no other call exists.
        /// </summary>
        private string ConnectedCall()
        {
            Interface<ICodecCallInterface>().Dial("1234", null, null);
            Assert.True(WaitFor(() => StandIn.CallsSnapshot().Any(c => c.Status == "Connected")));
            return StandIn.CallsSnapshot()[0].Id.ToString();
        }

        [Fact]
        public void CameraFarEndPresetsAndPower()
        {
            var control = Interface<ICodecControlInterface>();
            // Each move is checked before its stop, since CameraStop sets the motion back to
            // Stopped; a zoom move instead raises the zoom level to 1.
            control.CameraMove("1", CameraDirection.Left);
            Assert.Equal("Pan Left", StandIn.CameraMotion);
            control.CameraStop("1");
            Assert.Equal("Stopped", StandIn.CameraMotion);
            control.CameraMove("1", CameraDirection.ZoomIn);
            Assert.Equal(1, StandIn.Zoom);
            control.CameraStop("1");

            // Far-end commands are sent for the live call, and the StandIn records each one
            // prefixed with that call's id.
            string callId = ConnectedCall();
            control.FarendCameraMove(callId, CameraDirection.Up);
            control.FarendCameraStop(callId);
            control.FarendPresetSelect(callId, "3");
            control.FarendPresetStore(callId, "4");
            control.FarendSourceSelect(callId, "2");
            // Assert.Equal compares the sequences in order, so the recorded far-end commands must
            // match in both count and order.
            Assert.Equal(new[]
            {
                callId + " Camera Move Value: Up", callId + " Camera Stop", callId + " Preset Activate PresetId: 3",
                callId + " Preset Store PresetId: 4", callId + " Source Select SourceId: 2", callId + " Source Select SourceId: 7",
            }, StandIn.FarEnd);

            control.PresetActivate("2");
            Assert.Equal(2, StandIn.ActivePreset);
            control.Standby();
            Assert.True(StandIn.Standby);
            control.WakeCodec();
            Assert.False(StandIn.Standby);
            Assert.Equal(2, control.QueryCameraCount());

            var presets = Interface<ICodecPresetInterface>().QueryPresets();
            Assert.Equal(new[] { "1 Front", "2 Whiteboard" }, presets.Select(p => p.Index + " " + p.Name));
        }

        [Fact]
        public void UnknownPresetAndFarEndWithoutCallChangeNothing()
        {
            // Preset 9 and call 5 do not exist, so neither request may change the active preset or
            // add a far-end record.
            Interface<ICodecControlInterface>().PresetActivate("9");
            Interface<ICodecControlInterface>().FarendPresetSelect("5", "1");
            Assert.Equal(0, StandIn.ActivePreset);
            Assert.Empty(StandIn.FarEnd);
        }

        [Fact]
        public void DirectoryFetchWalksFoldersAndSearchMatches()
        {
            var directory = Interface<ICodecDirectoryInterface>();
            List<DirectoryEntry> fetched = null;
            int callbacks = 0;
            // The counter shows the folder walk delivers every entry in a single callback, not one
            // callback per folder.
            directory.Fetch(entries => { fetched = entries; callbacks++; });
            Assert.Equal(1, callbacks);
            // Entries are sorted before comparison because this test does not fix the order across
            // folders.
            Assert.Equal(new[] { "Alice 1001", "Bob 1002", "Carol 2001", "Reception 100" },
                fetched.Select(e => e.Name + " " + e.Number).OrderBy(n => n));
            // Folder f2 must have been searched, so the fetch goes below the top level.
            Assert.Contains("xCommand Phonebook Search FolderId: f2", StandIn.Received);

            List<DirectoryEntry> found = null;
            // Car finds only Carol, so matching ignores case here; a search with no match yields
            // an empty list, not null.
            directory.Search(entries => found = entries, "car");
            Assert.Equal("2001", Assert.Single(found).Number);
            directory.Search(entries => found = entries, "nobody");
            Assert.Empty(found);
        }

        [Fact]
        public void ConfigurationAndVideoInfo()
        {
            var config = Interface<ICodecConfigInterface>();
            config.SetSelfview(true);
            Assert.True(StandIn.Selfview);
            config.SetMainVideoSource("2");
            Assert.Equal(2, StandIn.MainSource);

            VideoInfo info = null;
            config.QueryVideoInfo(v => info = v);
            Assert.Equal(new[] { "Camera", "PC" }, info.Sources.Select(s => s.SourceName));
            Assert.Equal("Monitor", Assert.Single(info.Displays).OutputName);
            Assert.Equal(2, info.MainSource);
            Assert.Equal(2, info.VideoSources.Count);

            // The presentation source starts at 1 so the change to 2 is visible; VideoSources
            // index 1 maps to source 2 and index 0 to source 1.
            StandIn.PresentationSource = 1;
            config.SetPresentationSource(info.VideoSources[1]);
            Assert.Equal(2, StandIn.PresentationSource);
            config.SetMainSource(info.VideoSources[0]);
            Assert.Equal(1, StandIn.MainSource);
            // Passing 2 as the first argument sets the main source back to 2.
            config.SetVideoSourceConnector("2", "1");
            Assert.Equal(2, StandIn.MainSource);

            StandIn.SipUri = "lobby@example.test";
            var json = config.QueryConfiguration(XstCommandChannelProtocol.telnet);
            Assert.Equal("lobby@example.test", (string)json["SipUri"]);
            // The expected alias is the part of the SIP URI before the @.
            Assert.Equal("lobby", (string)json["H323Alias"]);
            Assert.Equal("1000full", config.GetNetworkDuplex(XstCommandChannelProtocol.telnet));
            Assert.Equal("none", config.GetRegistrationInfo().SIP);
        }

        [Fact]
        public void EndpointDetailsAndCallLog()
        {
            var details = Interface<ICodecDetailsInterface>();
            // Nothing is set up before this, so 3 is the count the StandIn reports unprompted.
            Assert.Equal(3, details.GetRoomAnalyticsPeopleCount(Channel));
            Assert.False(details.GetLocalPresentationState(Channel));
            // Presentation state is read before and after StartPresentation, so the query must
            // reflect the current state each time.
            Interface<ICodecCallInterface>().StartPresentation();
            Assert.True(details.GetLocalPresentationState(Channel));
            Assert.True(details.GetPeripheralsTouchPanelState(Channel));

            CallLog log = null;
            Interface<ICodecCallLogInterface>().GetCallLog(l => log = l);
            Assert.NotNull(log);
        }

        [Fact]
        public void DataMonitorReturnsChangedFigures()
        {
            var monitor = Interface<ICodecDataMonitorInterface>();
            string callId = ConnectedCall();
            Assert.Equal("1234", Assert.Single(monitor.PollCalls()).RemoteNumberStr);
            // IsCallExist takes the numeric id; no call has the id 99.
            Assert.True(monitor.IsCallExist(int.Parse(callId)));
            Assert.False(monitor.IsCallExist(99));

            // Without arguments RequestData returns a snapshot of every call; the new packet-loss
            // and bit-rate values seen after the StandIn channels change show each request reads
            // current figures.
            var snapshot = (EndpointSnapshotCQR)monitor.RequestData();
            Assert.Equal(0, Assert.Single(snapshot.calls).RxAudio.PacketsLost);
            StandIn.CallsSnapshot()[0].Channels["RxAudio"].Lost = 7;
            StandIn.CallsSnapshot()[0].Channels["TxVideo"].BitRate = 768000;
            snapshot = (EndpointSnapshotCQR)monitor.RequestData();
            Assert.Equal(7, snapshot.calls[0].RxAudio.PacketsLost);
            Assert.Equal(768000, snapshot.calls[0].TxVideo.BitRate);

            StandIn.CallsSnapshot()[0].Channels["RxVideo"].Lost = 12;
            // With an id, RequestData returns only that call's Call record, with its channel
            // figures and codec.
            var call = (Call)monitor.RequestData(0, int.Parse(callId));
            Assert.Equal(12, call.RxVideo.PacketsLost);
            Assert.Equal("G722", call.TxAudio.Codec);

            Interface<ICodecCallInterface>().Dial("5678", null, null);
            Assert.True(WaitFor(() => StandIn.CallsSnapshot().Count(c => c.Status == "Connected") == 2));
            string secondId = StandIn.CallsSnapshot()[1].Id.ToString();
            monitor.RequestData(0, int.Parse(secondId));
            StandIn.CallsSnapshot()[0].Channels["RxAudio"].Lost = 21;
            // After Clear on the first call's id, the next snapshot still lists both calls, and
            // the first one's loss is read afresh as 21.
            monitor.Clear(int.Parse(callId));
            snapshot = (EndpointSnapshotCQR)monitor.RequestData();
            Assert.Equal(new[] { callId, secondId }, snapshot.calls.Select(c => c.id).OrderBy(id => id));
            Assert.Equal(21, snapshot.calls.Single(c => c.id == callId).RxAudio.PacketsLost);

            monitor.Clear(-1);
            // Received is emptied first so only the two pings below are counted, one from each
            // channel.
            StandIn.Received.Clear();
            monitor.PingCommandChannel();
            monitor.PingFeedbackChannel();
            Assert.Equal(2, StandIn.Received.Count(r => r == "xCommand Ping"));

            var audio = monitor.GetAudioInfo();
            // Microphone connection states come back in order: the first connected, the second
            // not.
            Assert.Equal(new[] { true, false }, audio.MicrophoneConnectionStatus.Select(m => m.Connected));
        }
    }

    public class SteppedCameraTests : CodecTestBase
    {
        /// <summary>
        /// Uses the Sellano Board 10 model, on which a camera move is expected to repeat until
        /// stopped.
        /// </summary>
        public SteppedCameraTests() : base("Sellano Board 10")
        {
        }

        [Fact]
        public void CameraMoveRepeatsUntilStopped()
        {
            var control = Interface<ICodecControlInterface>();
            control.CameraMove("1", CameraDirection.Right);
            // Waiting for at least three pan steps shows the move repeats instead of sending a
            // single step.
            Assert.True(WaitFor(() => StandIn.Pan >= 3));
            control.CameraStop("1");
            int pan = StandIn.Pan;
            // After the stop the pan value must stay the same for 2.5 seconds, so no further steps
            // are sent.
            Thread.Sleep(2500);
            Assert.Equal(pan, StandIn.Pan);
        }
    }
}
