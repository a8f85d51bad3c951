using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Sellano.Codec
{
    public enum CallEntryType
    {
        Unknown,
        VideoCall,
        AudioCall
    }

    public enum CallMask
    {
        RecentAllMask = 0,
        RecentPlacedMask = 1,
        RecentReceivedMask = 2,
        RecentMissedMask = 4
    }

    public enum CallProtocol
    {
        Default,
        Sip,
        H323
    }

    public enum CallStatus
    {
        Unknown,
        Answered,
        Connected,
        Unanswered,
        Connecting,
        EstablOut,
        Dialing,
        Dialling,
        Ringing,
        Disconnecting,
        Idle,
        Error,
        Disconnected
    }

    public enum CameraDirection
    {
        Stop,
        Left,
        Right,
        Up,
        Down,
        ZoomIn,
        ZoomOut,
        Far,
        Near
    }

    public enum Capability
    {
        MultiSite,
        CameraControl,
        Layout,
        Preset,
        Compositing,
        Snapshot,
        PhonebookSearch,
        FullDuoSource,
        FarendControl,
        FarendControlAdv,
        DataMonitoring,
        Traceroute,
        NCAReport,
        PeopleCount,
        AudioInfo,
        ActivePolling
    }

    [Obsolete("See VideoSource object")]
    public enum CodecSourceType
    {
        Unknown,
        graphic,
        localInput,
        localMain,
        localPresentation,
        mostSpeaking,
        otherMain,
        ownMain,
        presentation,
        remoteMain,
        remotePresentation,
        videoFile
    }

    public enum CodecStatus
    {
        Unknown,
        Available,
        Incall
    }

    public enum DirectoryType
    {
        Local,
        Corporate
    }

    public enum EndpointStatus
    {
        None,
        InCall,
        Available,
        NotAvailable
    }

    public enum EnumAvCommand
    {
        AVCommandOn,
        AVCommandOff,
        AVCommandDocCamZoomInPress,
        AVCommandDocCamZoomInRelease,
        AVCommandDocCamZoomOutPress,
        AVCommandDocCamZoomOutRelease,
        AVCommandDvdPlay,
        AVCommandDvdStop,
        AVCommandDvdBack,
        AVCommandDvdForward,
        AVCommandDvdPause
    }

    public enum H323SetupMode
    {
        Direct,
        Gatekeeper
    }

    public enum NotificationType
    {
        Unspecified,
        ConnectionEstablished,
        ConnectionLost
    }

    public enum OperationStatus
    {
        Success,
        Failed
    }

    public enum PresentationStatus
    {
        Off,
        Sending,
        Receiving
    }

    public enum Protocol
    {
        Auto,
        HTTP,
        HTTPS,
        SSH,
        Telnet,
        SNMP
    }

    internal enum RequestPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest
    }

    internal enum RequestType
    {
        eXMLFile,
        eXMLCommand,
        eXMLXpath,
        eSnapshot
    }

    public enum SnapshotSite
    {
        None,
        Main,
        Local,
        Dual,
        Site1,
        Site2,
        Site3,
        Site4
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.example/CodecDriverFactory")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public enum XstPackageLocationSourceType
    {
        embedded,
        url,
        cloud,
        @file
    }

    public enum eCallStatus
    {
        eCallSynced,
        eCallClearOut,
        eCallProceeding,
        eCallAlerting,
        eCallIncoming,
        eCallDisconnected,
        eCallUnknown,
        eCallConnected = eCallSynced
    }

    public enum eChannelDir
    {
        In,
        Out
    }

    public enum eChannelType
    {
        Primary,
        Dual
    }

    public enum eOutputChannelType
    {
        Unknown,
        Main,
        Presentation
    }

    public enum eOutputDisplayType
    {
        Unknown,
        Local,
        Remote
    }
}
