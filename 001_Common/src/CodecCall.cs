namespace Sellano.Codec
{
    using Newtonsoft.Json;

    using NLog;

    using System;
    using Sellano.Common;

    [Serializable]
    public class Call
    {
        public string id;
        public string name;
        public CallStatus CallStatus;
        public string RemoteAddress;
        public int Bitrate;
        public string Presentation;
        public string CallType; // like conference
        public string Protocol;
        public DateTime StartTime;

        //From Call.Stat
        public Channel TxVideo;
        public Channel RxVideo;
        public Channel TxAudio;
        public Channel RxAudio;
        public Channel TxPresentation;
        public Channel RxPresentation;

        public Traceroute Traceroute { get; set; }

        /// <summary>
        /// Bitrate -1 means no rate is known yet. StartTime is the local time when this object is
        /// built, not a time reported by the endpoint.
        /// </summary>
        public Call()
        {
            id = null;
            name = null;
            RemoteAddress = null;
            StartTime = DateTime.Now;
            Bitrate = -1;
            Presentation = null;
            CallType = null;
            CallStatus = CallStatus.Unknown;
        }
    }

    /// <summary>
    /// The counters use -1 to mean the endpoint type did not report the value. UpdatePacketLoss
    /// replaces that -1 with 0.
    /// </summary>
    public class Channel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public string ResolutionX;
        public string ResolutionY;
        public string Resolution;  // out = {resolution}
        public string FrameRate;
        private readonly RatioOfSums _packetLoss = new RatioOfSums();
        public double PacketLossRate;
        public int BitRate;
        public int Jitter;
        public int PacketsSent;
        public int PacketsLost;
        public string Codec;

        public Channel()
{
            BitRate = -1;
	    Jitter = -1;        // Cisco Ctc does not supply this info.
	    PacketsLost = -1;   // Polycom does not support this.
	    PacketsSent = -1;   // Polycom does not support this.
	    // 	"rxVideo": {"resolution": "640x480", "bitrate": 768000, "jitter": 18, "packetLoss": 8, "packetLossRate": 0.41634424398412605, "packets": 3388, "encoding": "H.265"}
	    // 	"rxAudio":{"bitrate": 64000, "jitter": 1, "packetLoss": 4, "packetLossRate": 0.7105454450136522, "packets": 1032, "encoding": "G722"}
	    // Only Cisco vendor provides:
	    // "txAudio"
	    // 	"txVideo": {"resolution": "640x480", "resolutionX": 640, "resolutionY": 480, "fps": 25, "bitrate": 832000, "packetLoss": 4, "lostPackets": 5, "packetLossRate": 0.443354448361461, "packets": 1138, "encoding": "H.263"}
	    // 	"txAudio":{"resolution": "640x480", "resolutionX": 640, "resolutionY": 480, "fps": 25, "bitrate": 832000, "packetLoss": 4, "lostPackets": 5, "packetLossRate": 0.443354448361461, "packets": 1138, "encoding": "H.263"}
	    PacketLossRate = 0.0;
	}

        public void UpdatePacketLoss()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("UpdatePacketLoss"));

            // A rate is taken only when both counts were reported and at least one packet was
            // sent, so no ratio is ever formed over zero packets.
            if (PacketsLost != -1 && PacketsSent != -1 && PacketsSent != 0)
            {
                _packetLoss.UpdateSums(PacketsLost, PacketsSent);
                // The rate is read back from _packetLoss after this sample is added, not computed
                // from these two fields alone.
                PacketLossRate = _packetLoss.Current;
            }
            else
            {
                // Unreported counts become 0, so after this call -1 no longer marks them as
                // missing.
                if (PacketsLost == -1)
                    PacketsLost = 0;
                if (PacketsSent == -1)
                    PacketsSent = 0;
                PacketLossRate = 0.0; // PPP EQTORR-12150
            }
       }
    }
}
