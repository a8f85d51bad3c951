/*
 * Models one codec output display: its identity, resolution strings, role and an optional layout
 * of video frames, plus checks that classify the display by channel type (main or presentation)
 * and display type (local or remote). Those two type fields drive EnableLayout, which picks one of
 * three layout-assignment calls on the attached LayoutInfo. CreateFrameList flattens that layout's
 * frames into strings. Only the public members without JsonIgnore reach JSON: OutputID,
 * OutputName, MonitorRole, Layout and Connected. The lowercase public fields that carry the same
 * data are ignored, so each value is written once, under its property name.
 */
namespace Sellano.Codec
{
    using global::System;
    using global::System.Collections;
    using global::System.Drawing;
    using global::System.Linq;

    using NLog;

    using Sellano.Common;

    using Newtonsoft.Json;

    /// <summary>
    /// "AVSDisplayInfo": {
    ///    "monitorRole": "First",
    ///    "ID": 1,
    ///    "name": "1080p HMDI",
    ///    "connector": "HDMI",
    ///    "resolution": "1920x1080 60Hz",
    ///    "Layout" : {
    ///        "layoutid" : 62537,
    ///        "CanComposite" : "True",
    ///        "maxWindowsLocal" : 34,
    ///        "frames" : [
    ///            {
    ///                "id" : 11253,
    ///                "rectangle" : "0:0:1876:1056",
    ///                "videoSource" : "198.1",
    ///                "type" : "WIND_VID_VIDEO",
    ///                "maximized" : "False"
    ///            },
    ///            {
    ///                "id" : 62539,
    ///                "rectangle" : "0:1056:1024:576",
    ///                "videoSource" : "7",
    ///                "type" : "WIND_VID_VIDEO",
    ///                "maximized" : "False"
    ///            }
    ///        ]
    ///    }
    /// },
    /// </summary>
    public class CodecDisplay
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        string __siteID;
        [JsonIgnore]
        public string outputID;	// ID (not sourceId)
        [JsonIgnore]
        public string outputName;
        string __outputConnector;
        string __resolution;
        string __resolutionHeight;
        string __resolutionWidth;
        string __resolutionRefreshRate;
        [JsonIgnore]
        public string monitorRole;
        LayoutInfo __layout;
        bool __canComposite;
        int __maxWindowLocal;
        eOutputDisplayType __outputDisplayType;
        eOutputChannelType __outputChannelType;
        // 1.7 [EQTORR-4796]
        string ___outputLabel;

        // To initialize display in layout [EX90 M1.8]
        [JsonIgnore]
        public string connected;

        /// <summary>
        /// Every string starts empty rather than null except ResolutionRefreshRate and OutputLabel,
        /// which stay null. CanComposite and MaxWindowLocal keep false and 0, and Connected starts
        /// as the string "True".
        /// </summary>
        public CodecDisplay()
        {
            SiteID = "";
            OutputID = -1;
            OutputName = "";
            OutputConnector = "";
            Resolution = "";
            ResolutionHeight = "";
            ResolutionWidth = "";
            MonitorRole = "";
            OutputDisplayType = eOutputDisplayType.Unknown;
            OutputChannelType = eOutputChannelType.Unknown;
            Layout = null;
            connected = "True";
        }
        [JsonIgnore]
        public string SiteID {
            get {return __siteID; } 
            set {__siteID = value; }
        }

        /// <summary>
        /// Convert.ToInt32 turns a null outputID into 0 and throws FormatException on non-numeric
        /// text, so anything that writes the public field directly must keep it numeric.
        /// </summary>
        public int OutputID { get { return Convert.ToInt32(outputID); } set { outputID = value.ToString(); } }
        public string OutputName { get { return outputName; } set { outputName = value; } }
        [JsonIgnore]
        public string OutputConnector { get { return __outputConnector; } set { __outputConnector = value; } }
        [JsonIgnore]
        public string Resolution { get { return __resolution; } set { __resolution = value; } }
        [JsonIgnore]
        public string ResolutionHeight { get { return __resolutionHeight; } set { __resolutionHeight = value; } }
        [JsonIgnore]
        public string ResolutionWidth { get { return __resolutionWidth; } set { __resolutionWidth = value; } }
        [JsonIgnore]
        public string ResolutionRefreshRate { get { return __resolutionRefreshRate; } set { __resolutionRefreshRate = value; } }
        public string MonitorRole { get { return monitorRole; } set { monitorRole = value; } }
        public LayoutInfo Layout { get { return __layout; } set { __layout = value; } }
        [JsonIgnore]
        public bool CanComposite { get { return __canComposite; } set { __canComposite = value; } }
        [JsonIgnore]
        public int MaxWindowLocal { get { return __maxWindowLocal; } set { __maxWindowLocal = value; } }
        [JsonIgnore]
        public eOutputDisplayType OutputDisplayType { get { return __outputDisplayType; } set { __outputDisplayType = value; } }
        [JsonIgnore]
        public eOutputChannelType OutputChannelType { get { return __outputChannelType; } set { __outputChannelType = value; } }
        // 1.7 [EQTORR-4796]
        [JsonIgnore]
        public string OutputLabel { get { return ___outputLabel; } set {___outputLabel = value; } }
        public string Connected { get { return connected; } set { connected = value; } }

        /// <summary>
        /// Note: Use to reset layout back to default.
        /// </summary>
        public void ResetDisplayLayout()
        {
            // With no layout, HasLayout returns false, GetLayoutId returns -1 and CreateFrameList
            // returns an empty list.
            Layout = null;
        }

        public bool HasLayout()
        {
            bool bHas = false;
            if (Layout != null)
                bHas = true;

            return bHas;
        }

        /// <summary>
        /// -1 stands for no layout; otherwise the LayoutInfo's own id is returned unchanged.
        /// </summary>
        public int GetLayoutId()
        {
            if (Layout == null)
                return -1;

            return Layout.LayoutID;
        }
        /// <summary>
        /// True for any presentation channel, local or remote, which is why EnableLayout tests this
        /// before IsFarendMain.
        /// </summary>
        public bool IsPresentation()
        {
            var rv = false;
            if (__outputChannelType == eOutputChannelType.Presentation)
                rv = true;
            return rv;
        }
        public bool IsFarendMain()
        {
            var rv = false;
            if (__outputChannelType == eOutputChannelType.Main && __outputDisplayType == eOutputDisplayType.Remote)
                rv = true;
            return rv;
        }
        public bool IsFarendPresentation()
        {
            var rv = false;
            if (__outputChannelType == eOutputChannelType.Presentation && __outputDisplayType == eOutputDisplayType.Remote)
                rv = true;
            return rv;
        }
        /// <summary>
        /// Ignores the channel type, so remote main and remote presentation displays both count.
        /// </summary>
        public bool IsFarend()
        {
            var rv = false;
            if (__outputDisplayType == eOutputDisplayType.Remote)
                rv = true;
            return rv;
        }

        public bool IsLocal()
        {
            var rv = false;
            if (__outputDisplayType == eOutputDisplayType.Local)
                rv = true;
            return rv;
        }

        
        /// <summary>
        /// Each frame becomes "sourceId:rectangle:type:maximized", where the rectangle part is
        /// System.Drawing.Rectangle.ToString(). For example, a frame at 0,0 sized 1876 by 1056
        /// gives "{X=0,Y=0,Width=1876,Height=1056}" for that part. The untyped ArrayList holds only
        /// these strings, in FrameInfo order.
        /// </summary>
        public ArrayList CreateFrameList()
        {
            logger.Trace("{0} started. __layout: (empty - ({1}))", LogHelper.LogMethod("CreateFrameList"), __layout == null);

            var al = new ArrayList();

            // New [1.7]
            if (__layout != null)
            {
                Rectangle re;
                foreach (LayoutFrameInfo vo in __layout.FrameInfo)
                {
                    // The Rectangle is built only for its text form, which uses commas and equals
                    // signs, so it adds no colons of its own between the colon-separated parts.
                    re = new Rectangle(vo.PositionX, vo.PositionY, vo.Width, vo.Height);
                    al.Add(string.Format("{0}:{1}:{2}:{3}", vo.VideoSourceId, re.ToString(), vo.VideoSourceType, vo.bMaximized));
                }
            }

            return al;
        }

        /// <summary>
        /// Layout must be non-null here or a NullReferenceException is thrown, so callers check
        /// HasLayout first. The order matters: a presentation display takes the presentation
        /// assignment even if it is remote, and a remote main display takes the call assignment.
        /// Every other combination, including Unknown types, falls through to AssignLayout.
        /// </summary>
        public void EnableLayout()        
        {
            if (IsPresentation())
            {
                Layout.AssignLayoutPresentation();
            }
            else if (IsFarendMain())
            {
                Layout.AssignLayoutCall();
            }
            else // Local
            {
                Layout.AssignLayout();
            }            
        }
    }
}
