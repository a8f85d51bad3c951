/*
 * Holds the data contracts for endpoint snapshots sent as JSON: call and AV snapshots, config,
 * non-call activity, and audio and discovery data, with VideoInfo grouping the sources and
 * displays. VideoSource is an internal, non-serialized view over a CodecSource, optionally
 * narrowed to one connector and one signal. Its dotted Id uses the same format that
 * CodecSource.GetSelectedVideoSourceId builds. JsonProperty and JsonIgnore attributes decide the
 * wire names and which members are left out.
 */
using System.Collections.Generic;

namespace Sellano.Codec
{
    using Newtonsoft.Json;

    using NLog;                       
    using Sellano.Common;

    public class VideoInfo
    {
        /// <summary>
        /// Backup for older api (ie:.Integration) 
        /// </summary>              
        [JsonIgnore]
        public List<Preset> Presets;
        [JsonIgnore]
        public int CameraCount;
        public List<CodecSource> Sources;
        public List<CodecDisplay> Displays;

        // 
        // "AVSControlObject": {
        //    "monitorsInROW" : "3",
        //    "monitorRole" : "First:Second:Third", 
        //    "MainVideoSource" : "1",
        //    "PresentationSource" : "1"
        // },

        // From avControlInfo
        [JsonIgnore]
        public List<IVideoSource> VideoSources;

        /// <summary>
        /// A linear search that returns the first match or null. Sources must already be set, since
        /// nothing here creates it, and each entry's SourceID is parsed from text on every
        /// comparison.
        /// </summary>
        public CodecSource FindSource(int sourceID)
        {
            foreach (CodecSource codecSource in Sources)
                if (codecSource.SourceID == sourceID)
                    return codecSource;
            return null;
        }

        /// <summary>
        /// The same pattern over Displays, matched by OutputID; Displays must be non-null.
        /// </summary>
        public CodecDisplay FindDisplay(int displayID)
        {
            foreach (CodecDisplay display in Displays)
                if (display.OutputID == displayID)
                    return display;
            return null;
        }

        [JsonIgnore]
        public IVideoSource IMainSource;   // ** avInfo "activeIconVideoSources" rel. 1.7
        [JsonIgnore]
        public IVideoSource IPresentationSrc;

        /// <summary>
        /// Only these int ids are serialized; the IVideoSource references above are JsonIgnore.
        /// </summary>
        public int MainSource;
        public int PresentationSource;
    }

    //
    // PQM class. Not serialized
    //
    internal class VideoSource : IVideoSource
    {
        // Specific properties
        internal readonly CodecSource CodecSource;
        internal readonly CodecSourceConnector Connector;
        internal readonly CodecSourceConnectorSignal Signal;

        /// <summary>
        /// Leaves CodecSource null. Id then returns "", but SrcId, Name, DefaultLabel, Description
        /// and the camera properties throw.
        /// </summary>
        public VideoSource() { }

        public VideoSource(CodecSource codecSource)
        {
            CodecSource = codecSource;
            _connected = true;
        }
        public VideoSource(CodecSource codecSource, CodecSourceConnector connector)
        {
            CodecSource = codecSource;
            Connector = connector;
            // A connector-level source counts as connected only when it is the source's selected
            // connector.
            _connected = codecSource.SelectedConnector == connector.ConnectorString;
        }
        public VideoSource(CodecSource codecSource, CodecSourceConnector connector, CodecSourceConnectorSignal signal)
        {
            CodecSource = codecSource;
            Connector = connector;
            Signal = signal;
            // A signal-level source counts as connected only when both the connector and the
            // signal are the selected ones.
            _connected = codecSource.SelectedConnector == connector.ConnectorString 
                && connector.SelectedSignal == signal.SignalString;
        }

        public string Id
        {
            get {
                // Joins whichever levels are present with dots; for example, source 7, connector 2
                // and signal 3 give "7.2.3".
                return CodecSource == null ? "" : CodecSource.SourceID + (Connector != null ? "." + Connector.ConnectorID : "") + (Signal != null ? "." + Signal.SignalID : "");
            }
        }

        /// <summary>
        /// Return source ID
        /// </summary>
        public string SrcId
        {
            get { return CodecSource.SourceID.ToString(); }
        }

        public string DefaultLabel
        {
            get
            {
                // Appends "-connector" and "-signal" when those are present and non-null. For
                // example, source "Camera", connector "HDMI" and no signal give "Camera-HDMI".
                return Name + (Connector != null && Connector.ConnectorString != null ? "-" + Connector.ConnectorString : "")
                    + (Signal != null && Signal.SignalString != null ? "-" + Signal.SignalString : "");
            }
        }

        public string Name
        {
            get { return CodecSource.SourceName; }
        }

        public string Description
        {
            // Prefers the connector string and falls back to the source name for source-level
            // entries.
            get { return Connector != null ? Connector.ConnectorString : CodecSource.SourceName; }
        }

        public bool CameraControlMode
        {
            get { return CodecSource.CameraControlModeOn; }
        }

        public string CameraControlId
        {
            get { return CodecSource.CameraControlCameraId.ToString(); }
        }

        public string Label
        {
            get
            {
                // An explicit label takes precedence. A null or empty label falls back to
                // DefaultLabel, so assigning "" restores the default.
                return !string.IsNullOrEmpty(_label) ? _label : DefaultLabel;
            }
            set
            {
                // PQM: P169 Add [".grxb-label" value="new source name"] 
                _label = value;
            }
        }

        public override string ToString()
        {
            return Id;
        }

        private bool _connected;
        private string _label;
        public bool Connected
        {
            get { return _connected; }
            set { _connected = value; }

        }
    }

    public class AudioInfo
    {
        [JsonProperty("microphoneMuteStatus")]
        public bool MicrophoneMuteStatus;

        public List<MicStatus> MicrophoneConnectionStatus;
    }

    public class MicStatus
    {
        public string Microphone;
        public bool Connected;

        /// <summary>
        /// Only the bool Connected is serialized; this string form is JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public string connected;
    }

    public class RegistrationInfo
    {
        public string H323Id;
        public string E164Id;
        public string SIP;

        public RegistrationInfo()
        {
            H323Id = "";
            E164Id = "";
            SIP = "";
        }
    }

    public class MXPSwitchObject
    {
        public bool bSwitchConnected;
        public List<bool> ConnectedSources;

        /// <summary>
        /// The list always starts with four false entries, and bSwitchConnected starts false.
        /// </summary>
        public MXPSwitchObject()
        {
            bSwitchConnected = false;
            ConnectedSources = new List<bool>();
            for (int i = 0; i < 4; i++)
            {
                ConnectedSources.Add(false);
                ConnectedSources[i] = false;
            }
        }
    }

    //{
    //   "id" : 1234,
    //   "status" : "Success",
    //   "reason" : null,
    //   "numCalls" : 1,
    //   "calls" : [...],
    //   "avInfo" : {...}
    //} 
    public class EndpointSnapshotCQR
    {
        public long id;
        public string status;
        public string Reason;
        public int numCalls;
        public List<Call> calls;
        [JsonProperty("avInfo")]
        public VideoInfo videoInfo;
        public string Presentation { get; set; }

        /// <summary>
        /// numCalls is kept separately from calls and is not derived from calls.Count.
        /// </summary>
        public EndpointSnapshotCQR()
        {
            calls = new List<Call>();
            status = "None";
            Reason = "";
            numCalls = 0;
            videoInfo = new VideoInfo();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves videoInfo null.
        /// </summary>
        public EndpointSnapshotCQR(long epID, string statusIn, string statusReason)
        {
            calls = new List<Call>();
            status = statusIn;
            Reason = statusReason;
            numCalls = 0;
            id = epID;
        }
    }

    //
    public class EndpointSnapshotAVS
    {
        public long id;
        public string status;
        public string Reason;
        [JsonProperty("avStatus")]
        public VideoInfo videoStatus;
        [JsonProperty("audioStatus")]
        public AudioInfo audioStatus;
        public string sysUpTime;
        [JsonProperty("cdp_duplex")]
        public string duplexConfiguration;
        public string Presentation { get; set; }

        /// <summary>
        /// audioStatus is left null by both constructors.
        /// </summary>
        public EndpointSnapshotAVS()
        {
            status = "None";
            Reason = "";
            videoStatus = new VideoInfo();
            sysUpTime = "";
            duplexConfiguration = "";
        }

        /// <summary>
        /// Leaves sysUpTime and duplexConfiguration null, unlike the parameterless constructor.
        /// </summary>
        public EndpointSnapshotAVS(long epID, string statusIn, string statusReason)
        {
            status = statusIn;
            Reason = statusReason;
            id = epID;
            videoStatus = new VideoInfo();
        }
    }

    public class EndpointSnapshotConfig
    {
        public long id;
        public string status;
        public string Reason;
        public object config;
        
        public EndpointSnapshotConfig()
        {
            status = "None";
            Reason = "";
        }
    }

    public class EndpointNonCallActivity
    {
        public long id;         // Endpoint id.
        public string status;

        /// <summary>
        /// Each nullable stays null until a value is reported, so null means no update for that
        /// item.
        /// </summary>
        public int? headCount;   // usage: avEventType.HeadCountStatus=count  
        public bool? presenting; // usage: avEventType.PresentationSource=sourceId e.g.: HDMI-2
        public bool? touchPanelOn; // active touch panel page

        public EndpointNonCallActivity(long Id)
        {
            id = Id;
            headCount = null;
            presenting = null;
            touchPanelOn = null;
        }

        /// <summary>
        /// True once any of the three values is set; JsonIgnore keeps it out of the JSON.
        /// </summary>
        [JsonIgnore]
        public bool HasUpdates { 
            get
            {
                return  headCount != null || presenting != null || touchPanelOn != null;
            } 
        }
    }


    /// <summary>
    /// Has no members of its own, so it behaves exactly as a JObject.
    /// </summary>
    public class EndpointConfig : Newtonsoft.Json.Linq.JObject
    {

    }

    public class DiscoveryProtocol
    {
        public string name;
        public string ipAddress;
        public string model;
        public string portID;
        public string vlanID;
        public string duplex;
    }
}
