/*
 * Obsolete description of a codec video input. A source holds one or more connectors, each with
 * its own signals; string fields name the selected connector and, inside it, the selected signal.
 * GetSelectedVideoSourceId follows those two selections to build a dotted id. SourceID is stored
 * as text and parsed on every read. Of the public members, SourceID, SourceName, Connected,
 * SignalState and SignalType are serialized; the internal resolution, quality and site properties
 * are not.
 */
namespace Sellano.Codec
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    [System.Obsolete("See VideoSource object")]
    public class CodecSource
    {
        /// <summary>
        /// sourceID is not set, so SourceID reads 0 until it is assigned. Connected, SignalState
        /// and SignalType start null, and the "Off" camera mode keeps CameraControlModeOn false.
        /// </summary>
        public CodecSource()
        {
            __quality = "";
            __resHeight = 0;
            __resRefreshRate = 0;
            __resWidth = 0;
            __selectedConnector = "";
            __siteID = 0;
            sourceName = "";
            __sourceLabel = "";
            __sourceType = CodecSourceType.Unknown;
            __cameraControlMode = "Off";
            __cameraControlCameraId = 0;
            Connectors = new List<CodecSourceConnector>();
        }

        int __siteID;
        [JsonIgnore]
        public string sourceID;
        [JsonIgnore]
        public string sourceName;
        int __resHeight;
        int __resWidth;
        string __sourceLabel;
        int __resRefreshRate;
        string __quality;
        string __selectedConnector;
        CodecSourceType __sourceType;
        string __cameraControlMode;
        int __cameraControlCameraId;
        [JsonIgnore]
        public List<CodecSourceConnector> Connectors; // can contain more 1 connector [EQTORR-9835 : EQLink29]
        [JsonIgnore]
        public string connected;
        [JsonIgnore]
        public string signalState;
        [JsonIgnore]
        public string signalType;

        internal int SiteID { get { return __siteID; } set { __siteID = value; } }
        /// <summary>
        /// A null sourceID gives 0; non-numeric text throws FormatException.
        /// </summary>
        public int SourceID { get { return System.Convert.ToInt32(sourceID); } set { sourceID = value.ToString(); } }
        public string SourceName { get { return sourceName; } set { sourceName = value; } }
        internal int ResHeight { get { return __resHeight; } set { __resHeight = value; } }
        internal int ResWidth { get { return __resWidth; } set { __resWidth = value; } }
        [JsonIgnore]
        public string SourceLabel { get { return __sourceLabel; } set { __sourceLabel = value; } }
        internal int ResRefreshRate { get { return __resRefreshRate; } set { __resRefreshRate = value; } }
        internal string Quality { get { return __quality; } set { __quality = value; } }
        [JsonIgnore]
        public string SelectedConnector { get { return __selectedConnector; } set { __selectedConnector = value; } }
        [JsonIgnore]
        public CodecSourceType SourceType { get { return __sourceType; } set { __sourceType = value; } }
        /// <summary>
        /// A case-sensitive match on "On"; a null mode set through CameraControlMode would make
        /// this getter throw.
        /// </summary>
        [JsonIgnore]
        public bool CameraControlModeOn { get { return __cameraControlMode.Equals("On"); } }

        [JsonIgnore]
        internal string CameraControlMode { get { return __cameraControlMode; } set { __cameraControlMode = value; } }
        [JsonIgnore]
        public int CameraControlCameraId { get { return __cameraControlCameraId; } set { __cameraControlCameraId = value; } }
        public string Connected { get { return connected; } set { connected = value; } }
        public string SignalState { get { return signalState; } set { signalState = value; } }
        public string SignalType { get { return signalType; } set { signalType = value; } }

        // can contain more 1 connector : connector to which source is connected or active [EQTORR-9835 : EQLink29]
        public CodecSourceConnector GetSelectedConnector()
        {
            // Returns the first connector whose ConnectorString equals SelectedConnector by
            // ordinal comparison, or null. Both default to "", so a freshly built connector
            // matches an unset selection.
            foreach (var conn in Connectors)
            {
                if (conn.ConnectorString == SelectedConnector) return conn;
            }
            return null;
        }

        /// <summary>
        /// True only for the two remote source types.
        /// </summary>
        public bool IsFarend()
        {
            var bRet = false;

            if (__sourceType == CodecSourceType.remoteMain ||
                __sourceType == CodecSourceType.remotePresentation)
                bRet = true;

            return bRet;
        }

        /// <summary>
        /// Builds "source.connector" and appends ".signal" when a signal is selected. For example,
        /// SourceID 7, ConnectorID 2 and signal 3 give "7.2.3", or "7.2" with no selected signal.
        /// Returns null when no connector matches.
        /// </summary>
        public string GetSelectedVideoSourceId()
        {
            var conn = GetSelectedConnector();

            if(conn == null)  // New [1.7]
                return null;  // Was ""

            var rv = (string) null;
            
            // -- Add connector id and signal id sufix to id returned : av/Current/ --

            rv = string.Format("{0}.{1}", SourceID, conn.ConnectorID);

            var csignal = conn.GetSelectedSignal();
            if(csignal != null)
              rv = string.Format("{0}.{1}", rv, csignal.SignalID);

            return rv;
        }

    }
}
