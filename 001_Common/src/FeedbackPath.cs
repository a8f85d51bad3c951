/*
 * Gathers, as string constants on one class, the path names for codec status and configuration
 * values and a few event names.
 */
using System;

namespace Sellano.Codec
{
    public class FeedbackPath
    {
        /// <summary>
        /// Most values are slash-separated paths under Status/ or Configuration/. CallEnd and
        /// ScreenChange are bare names.
        /// </summary>
        public const String StatusCall = "Status/Call";
        public const String CallEnd = "CallEnd";
        public const String Screensaver = "Status/Standby/Active";
        public const String ChannelStatus = "Status/MediaChannels/Call";
        public const String CameraStatus = "Status/Camera";
        public const String ChannelDiagnostics = "Status/Diagnostics/Call";
        public const String StatusAudioMicMute = "Status/Audio/Microphones/Mute";
        public const String StatusAudioVolume = "Status/Audio/Volume";
        public const String StatusPresentation = "Status/Conference/Presentation/Mode";
        public const String StatusCameraPosition = "Status/Camera/Position";
        public const String StatusSwitch = "Status/Switch";
        public const String StatusH323GatekeeperStatus = "Status/H323/Gatekeeper/Status";
        public const String StatusH323GatekeeperAddress = "Status/H323/Gatekeeper/Address";
        public const String StatusH323GatekeeperPort = "Status/H323/Gatekeeper/Port";
        public const String StatusSIPProxyStatus = "Status/SIP/Proxy/Status";
        public const String StatusSIPProxyAddress = "Status/SIP/Proxy/Address";
        /// <summary>
        /// The name starts with Status, but the value is a Configuration path.
        /// </summary>
        public const String StatusAllowWebSnapshots = "Configuration/Video/AllowWebSnapshots";
        public const String ConfigurationSelfview = "Configuration/Video/Selfview";
        public const String ConfigurationMainVideoSource = "Configuration/Video/MainVideoSource";
        public const String ConfigurationPresentationSource = "Configuration/Video/DefaultPresentationSource";
        /// <summary>
        /// This is a parent path: ConfigurationSelfview, ConfigurationMainVideoSource and
        /// ConfigurationPresentationSource all lie beneath it.
        /// </summary>
        public const String VideoInfo = "Configuration/Video";
        public const String ConfigH323AliasID = "Configuration/H323/Profile/H323Alias/ID";
        public const String ConfigH323AliasE164 = "Configuration/H323/Profile/H323Alias/E164";
        public const String ConfigSipUri = "Configuration/SIP/Profile/URI";
        public const String ConfigNetworkServicesH323 = "Configuration/NetworkServices/H323/Mode";
        public const String ConfigNetworkServicesSIP = "Configuration/NetworkServices/SIP/Mode";
        public const String ScreenChange = "ScreenChange";

        /// <summary>
        /// Unlike the entries above, this path has neither a Status nor a Configuration root.
        /// </summary>
        public const string ConfigPathVideoInputs = "Video/Input/Source";

        /// <summary>
        /// The only entry that starts with a slash.
        /// </summary>
        public const string ConfigMonitors = "/Status/Video/Monitors";

        /// <summary>
        /// The class holds only constants, so an instance carries no state of its own.
        /// </summary>
        public FeedbackPath()
        {
        }
    }
}
