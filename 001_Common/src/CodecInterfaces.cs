/*
 * Sets the contract between callers and a codec driver: ICodecDriver opens the connection, answers
 * capability questions and hands out feature interfaces through GetInterface<T>, and each feature
 * interface carries a Parent link back to a driver. Work goes out as direct commands such as dial,
 * mute, camera and layout calls, while results come back either as return values, through
 * GenericCallback<T> or CallbackDelegate callbacks, or as events. ICodecBasicInterface gathers
 * call, mute, presentation and camera operations in one place, and the narrower interfaces split
 * the same kinds of operation by feature. Many methods take identifiers as strings, while the
 * data-monitor methods and one DTMF overload take ints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Sellano.Codec.D3;

namespace Sellano.Codec
{
    /// <summary>
    /// Parent is read-write, so a feature object can be attached to its driver after it is created.
    /// </summary>
    public interface ICodecInterface
    {
        ICodecDriver Parent { get; set; }
    }

    /// <summary>
    /// The driver implements IDisposable, so callers release it through Dispose.
    /// </summary>
    public interface ICodecDriver : IDisposable
    {
        void InitializeConnection();
        /// <summary>
        /// The parameterless overload takes no host or credentials. This overload supplies them
        /// together with a Protocol value.
        /// </summary>
        void InitializeConnection(string host, string username, string password, Protocol protocol);
        bool HasCapability(Capability cab);
        /// <summary>
        /// T is limited to ICodecInterface types. HasCapability takes a Capability value and
        /// answers with a bool.
        /// </summary>
        T GetInterface<T>() where T : ICodecInterface;
        /// <summary>
        /// The raw command interface is exposed as a property, beside GetInterface&lt;T&gt;.
        /// </summary>
        ICodecRawInterface RawInterface { get; }
        CodecInfo CodecInfo { get; }
        event NotifcationEventHandler OnNotification;
    }

    /// <summary>
    /// Call, audio, video, presentation and camera control in one interface. The call events hand
    /// over a CallStatsEntry, and the state events hand over the new bool, int or
    /// PresentationStatus value.
    /// </summary>
    public interface ICodecBasicInterface : ICodecInterface
    {
        void Dial(string address);
        void CallAccept(string id);
        void CallReject(string id);
        void CallCancel(string id);
        void CallEnd(string id);
        void DisconnectAll();
        void SetSelfview(bool enable);
        void SetAudioMute(bool mute);
        void SetVolume(int volume);
        void SetVideoMute(bool mute);
        void StartPresentation();
        void StopPresentation();
        /// <summary>
        /// This CameraMove takes no camera id, unlike ICodecControlInterface.CameraMove.
        /// </summary>
        void CameraMove(CameraDirection direction);
        void CameraStop();
        RegistrationInfo GetRegistrationInfo();
        event GenericCallback<CallStatsEntry> OnIncomingCall;
        event GenericCallback<CallStatsEntry> OnOutgoingCallRinging;
        event GenericCallback<CallStatsEntry> OnOutgoingCallEstablished;
        event GenericCallback<CallStatsEntry> OnExistingCall;
        event GenericCallback<CallStatsEntry> OnCallEnded;
        event GenericCallback<bool> OnMicMuteChange;
        event GenericCallback<bool> OnSelfViewChange;
        event GenericCallback<int> OnVolumeChange;
        event GenericCallback<PresentationStatus> OnPresentationChange;
        void ForceFeedback();
        void Unregister();
    }

    public interface ICodecCallInterface : ICodecInterface
    {
        /// <summary>
        /// Call rate and PIN are passed as strings next to the address.
        /// </summary>
        void Dial(string address, string callRate, string pin);
        /// <summary>
        /// The CallProtocol argument picks Default, Sip or H323 for an audio-only call.
        /// </summary>
        void DialAudio(string number, CallProtocol callProtocol);
        void CallAccept(string id);
        void CallReject(string id);
        void CallCancel(string id);
        void CallEnd(string id);
        void DisconnectAll();
        void SetAudioMute(bool mute);
        void SetVolume(int volume);
        void SetVideoMute(bool mute);
        void StartPresentation();
        /// <summary>
        /// The overload with an int connector id names which input to present.
        /// </summary>
        void StartPresentation(int connectorID);
        void StopPresentation();
    }

    public interface ICodecCallLogInterface : ICodecInterface
    {
        /// <summary>
        /// The call log comes back through the callback, not as a return value.
        /// </summary>
        void GetCallLog(GenericCallback<CallLog> callback);
    }

    public interface ICodecConfigInterface : ICodecInterface
    {
        void SetPresentationSrc(string presentationSrc);
        void SetLayout(string layoutFamily);
        void SetSelfview(bool enable);
        void SipReg(string uri);
        void H323Reg(string id);
        void E164Reg(string id);
        void H323CallSetupMode(H323SetupMode mode);
        void NetworkServicesSip(bool bOn);
        void NetworkServicesH323(bool bOn);
        void SetVideoSourceConnector(string sourceId, string connector);
        void SetVideoSourceConnector(string sourceId, string connector, string signal);
        void SetMainVideoSource(string sourceId);
        void SetMainSource(IVideoSource source);
        void SetPresentationSource(IVideoSource source);
        /// <summary>
        /// Video info arrives through a callback. QueryConfiguration and GetNetworkDuplex instead
        /// return directly, and take an XstCommandChannelProtocol to pick the channel.
        /// </summary>
        void QueryVideoInfo(GenericCallback<VideoInfo> callback);
        void QuerySwitchInfo();
        JObject QueryConfiguration(XstCommandChannelProtocol connectionProtocol);
        RegistrationInfo GetRegistrationInfo();
        string GetNetworkDuplex(XstCommandChannelProtocol connectionProtocol);
        string GetVideoSourcesState(VideoInfo videoInfo);
        /// <summary>
        /// Together with GetVideoSourcesState, this reads and writes the source states of a
        /// VideoInfo in string form.
        /// </summary>
        void SetVideoSourcesState(VideoInfo videoInfo, string sourceStates);
    }

    /// <summary>
    /// Local cameras are addressed by camera id and far-end actions by call id.
    /// </summary>
    public interface ICodecControlInterface : ICodecInterface
    {
        void CameraMove(string cameraId, CameraDirection direction);
        void CameraStop(string cameraId);
        void FarendCameraMove(string callID, CameraDirection direction);
        void FarendCameraStop(string callID);
        void FarendPresetSelect(string callID, string presetID);
        void FarendPresetStore(string callID, string presetID);
        void FarendSourceSelect(string callID, string sourceID);
        /// <summary>
        /// All four position quantities are passed as strings.
        /// </summary>
        void CameraPositionSet(string cameraId, string pan_qty, string tilt_qty, string zoom_qty, string focus_qty);
        void CameraTriggerAutoFocus(string cameraId);
        void PresetActivate(string presetId);
        void DTMFSend(string value);
        /// <summary>
        /// This DTMF overload targets a call by int id. The other overload takes no call id.
        /// </summary>
        void DTMFSend(int CallID, string value);
        int QueryCameraCount();
        void WakeCodec();
        void Standby();
        void SetDoNotDisturb(bool dnd);
        /// <summary>
        /// Same argument pair as IAvCommandDispatcher.Dispatch: a source id and an EnumAvCommand.
        /// </summary>
        void SendAvCommand(string srcId, EnumAvCommand command);
    }

    /// <summary>
    /// ConnectionProtocol is read-write. RequestData returns an untyped object, and IsCallExist
    /// returns bool?, so callers must handle null as well as true and false.
    /// </summary>
    public interface ICodecDataMonitorInterface : ICodecInterface
    {
        object RequestData();
        object RequestData(int callIndex, int callId);
        XstCommandChannelProtocol ConnectionProtocol { get; set; }
        void Clear(int callID);
        bool? IsCallExist(int callId);
        AudioInfo GetAudioInfo();
        void PingCommandChannel();
        void PingFeedbackChannel();
        CallStatsEntry[] PollCalls();
    }

    /// <summary>
    /// Each query takes the command channel to use explicitly, and returns a nullable value that
    /// callers must check.
    /// </summary>
    public interface ICodecDetailsInterface : ICodecInterface
    {
        int? GetRoomAnalyticsPeopleCount(ID3CommandChannel commandChannel);
        bool? GetLocalPresentationState(ID3CommandChannel commandChannel);
        bool? GetPeripheralsTouchPanelState(ID3CommandChannel commandChannel);
    }

    /// <summary>
    /// Fetch, IncrementalFetch and Search deliver a List&lt;DirectoryEntry&gt; through the
    /// callback. AddContact and DeleteContact return nothing.
    /// </summary>
    public interface ICodecDirectoryInterface : ICodecInterface
    {
        void Fetch(GenericCallback<List<DirectoryEntry>> onResult);
        void IncrementalFetch(GenericCallback<List<DirectoryEntry>> onResult);
        void AddContact(DirectoryEntry contact);
        void DeleteContact(string contactId);
        void Search(GenericCallback<List<DirectoryEntry>> onResult, string searchString);
    }

    public interface ICodecFeedbackInterface : ICodecInterface
    {
        /// <summary>
        /// A listener registers under a path string, either untyped through FeedbackListener or
        /// typed through GenericCallback&lt;T&gt;. List returns the path strings as an array.
        /// </summary>
        void Register(string pathId, FeedbackListener listener);
        void Register<T>(string pathId, GenericCallback<T> listener);
        void UnregisterAll();
        string[] List();
        void ForceFeedback();
        void ForceFeedback(string path);
        void Pause();
        void Resume();
    }

    public interface ICodecKeyControlInterface : ICodecInterface
    {
        void KeyPress(string key);
        void KeyRelease(string key);
        void KeyClick(string key);
    }

    /// <summary>
    /// AddLayout and AddFrame return int ids. The other methods take layout, layer and frame ids
    /// back as strings. LayoutInfo treats -1 from AddFrame as failure and passes its slot index as
    /// layerId.
    /// </summary>
    public interface ICodecLayoutInterface : ICodecInterface
    {
        List<List<LayoutFrameInfo>> QueryLayout();
        int AddLayout();
        void AssignLayout(string outputId, string layoutId, string callId);
        void AssignLayoutCall(string layoutId, string callId);
        void AssignLayoutPresentation(string layoutId);
        void UnassignLayout(string outputId, string callId, string layoutId);
        void ResetLayout();
        int AddFrame(string layoutId, string layerId, LayoutFrameInfo frame);
        void UpdateFrame(string layoutId, string layerId, LayoutFrameInfo frame);
        void RemoveFrame(string layoutId, string frameId);
        void SynchronousLayoutOperations(bool enable);
    }

    /// <summary>
    /// Call changes arrive as a whole list of CallStatsEntry, and pan, tilt, zoom and focus arrive
    /// as ints.
    /// </summary>
    public interface ICodecNotificationInterface : ICodecInterface
    {
        event GenericCallback<List<CallStatsEntry>> OnCallChange;
        event GenericCallback<bool> OnMicMuteChange;
        event GenericCallback<bool> OnSelfViewChange;
        event GenericCallback<bool> OnSignInChange;
        event GenericCallback<int> OnVolumeChange;
        event GenericCallback<PresentationStatus> OnPresentationChange;
        event GenericCallback<int> OnPanChange;
        event GenericCallback<int> OnTiltChange;
        event GenericCallback<int> OnZoomChange;
        event GenericCallback<int> OnFocusChange;
        event GenericCallback<VideoInfo> OnVideoInfoChange;
        void ForceFeedback();
        void ResetEndpointCallsState();
    }

    public interface ICodecPresetInterface : ICodecInterface
    {
        List<Preset> QueryPresets();
    }

    public interface ICodecRawInterface : ICodecInterface
    {
        /// <summary>
        /// Three modes: fire and forget, an asynchronous reply through CallbackDelegate, or a
        /// blocking call that returns the reply as a StreamReader.
        /// </summary>
        void SendCommand(string cmd, params string[] args);
        void SendCommand(CallbackDelegate callback, string cmd, params string[] args);
        StreamReader SendCommandSync(string cmd, params string[] args);
    }

    public interface ICodecSnapshotInterface : ICodecInterface
    {
        /// <summary>
        /// The snapshot image arrives as a StreamReader through the callback, for the site chosen
        /// by the SnapshotSite value.
        /// </summary>
        void TakeSnapshot(SnapshotSite site, GenericCallback<StreamReader> callback);
    }

    public interface ICodecSnmpDataInterface : ICodecInterface
    {
        object SendSnmpCommand(string command);
    }

    public interface ICodecTraceroute : ICodecInterface
    {
        /// <summary>
        /// The first call starts collection for an alias, and GetBackgroundTracerouteData returns
        /// what was gathered for it. TracerouteRemoteCaller returns a Traceroute directly.
        /// </summary>
        void StartBackgroundTracerouteCollection(string remoteAlias);
        Traceroute GetBackgroundTracerouteData(string remoteAlias);
        Traceroute TracerouteRemoteCaller(string remoteAlias);
    }

    /// <summary>
    /// Only Connected has a setter; every other member is read-only.
    /// </summary>
    public interface IVideoSource
    {
        string Id { get; }
        string SrcId { get; }
        string Name { get; }
        string Description { get; }
        bool CameraControlMode { get; }
        string CameraControlId { get; }
        string Label { get; }
        bool Connected { get; set; }
    }
}
