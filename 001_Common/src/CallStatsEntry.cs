/*
 * Models per-call statistics: a call summary, a per-call channel table of video and audio stats,
 * and small wrappers around raw report text. ChannelStatus keeps up to four video slots and two
 * audio slots, creates them on demand through the Validate and Create methods, and finds them
 * again by channel id. MergeChannelStatus takes a freshly parsed ChannelStatus and copies its
 * non-empty string fields, matched by field name through reflection, into the slots that already
 * hold the same channel id. Empty strings throughout stand for "no value", which is what lets a
 * merge skip them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NLog;

namespace Sellano.Codec
{
    public class CallStatsEntry
    {
        public string Address;
        public eCallStatus Status;
        public int NumVideoChannels;
        public string DisplayName;
        public string RemoteNumberStr;
        public string CallType;
        public string CallSetupProtocol;
        public int CallID;
        public bool isBridgeCall;
        public string CallRate;
        public string Duration;
        public DateTime StartTime;
        public ChannelStatus channelStatus;
        public List<CallParticipant> callParticipants;

        /// <summary>
        /// Defaults describe a disconnected call with no id (-1) and no channel data.
        /// </summary>
        public CallStatsEntry()
        {
            Address = "";
            Status = eCallStatus.eCallDisconnected;
            CallSetupProtocol = "";
            RemoteNumberStr = "";
            CallID = -1;
            DisplayName = "";
            CallType = "";
            Duration = "";
            StartTime = DateTime.MinValue;
            channelStatus = null;
            isBridgeCall = false;
            callParticipants = new List<CallParticipant>();
        }

        /// <summary>
        /// Only an object of exactly CallStatsEntry type can match; a subclass instance compares
        /// unequal even with the same status and id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(CallStatsEntry)) return false;
            return Equals((CallStatsEntry)obj);
        }

        public bool Equals(CallStatsEntry other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Identity is status plus call id; name, rate, duration and participants are ignored,
            // so the same call in a new status counts as a different entry.
            return Equals(other.Status, Status) && other.CallID == CallID;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal entries hash alike; for example
            // a status hash of 2 with CallID 5 gives (2*397)^5 = 799.
            return (Status.GetHashCode() * 397) ^ CallID;
        }
    }

    public class ChannelStatus
    {
        public int CallID;
        VideoStats[,] Video;  //stores the CallStats and CallStatsRx entries
        AudioStats[] Audio;
        /// <summary>
        /// Starts true; only the IsActive property changes it.
        /// </summary>
        bool bActive;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ChannelStatus()
        {
            CallID = -1;
            Video = new VideoStats[2, 2]; //[0,0]: Main Video In, [0,1] Main Video Out, [1,0] Dual Video In, [1,1] Dual Video Out
            Audio = new AudioStats[2];  //[0] Main Audio In, [1] Main Audio Out   
            bActive = true;
        }

        /// <summary>
        /// Creates the main outgoing video slot on first use, stamping the channel id as a decimal
        /// string; once the slot exists it is returned unchanged, even if a different channelId is
        /// passed. The other Validate methods and CreateMainAudioOut follow the same pattern for
        /// their own slots.
        /// </summary>
        internal VideoStats ValidateMainVideoOut(int channelId)
        {
            if (GetMainVideoOut() == null)
            {
                Video[0, 1] = new VideoStats();
                Video[0, 1].ChannelID = channelId.ToString();
            }
            return GetMainVideoOut();
        }

        internal VideoStats ValidateMainVideoIn(int channelId)
        {
            if (GetMainVideoIn() == null)
            {
                Video[0, 0] = new VideoStats();
                Video[0, 0].ChannelID = channelId.ToString();
            }
            return GetMainVideoIn();
        }

        internal VideoStats ValidateDualVideoIn(int channelId)
        {
            if (GetDualVideoIn() == null)
            {
                Video[1, 0] = new VideoStats();
                Video[1, 0].ChannelID = channelId.ToString();
            }
            return GetDualVideoIn();
        }

        internal VideoStats ValidateDualVideoOut(int channelId)
        {
            if (GetDualVideoOut() == null)
            {
                Video[1, 1] = new VideoStats();
                Video[1, 1].ChannelID = channelId.ToString();
            }
            return GetDualVideoOut();
        }

        internal AudioStats ValidateMainAudioIn(int channelId)
        {
            if (GetMainAudioIn() == null)
            {
                Audio[0] = new AudioStats();
                Audio[0].ChannelID = channelId.ToString();
            }
            return GetMainAudioIn();
        }

        public AudioStats CreateMainAudioOut(int channelId)
        {
            if (GetMainAudioOut() == null)
            {
                Audio[1] = new AudioStats();
                Audio[1].ChannelID = channelId.ToString();
            }
            return GetMainAudioOut();
        }

        //get methods
        public VideoStats GetMainVideoOut()         { return Video[0, 1]; }
        public VideoStats GetDualVideoOut()         { return Video[1, 1]; }
        public VideoStats GetMainVideoIn()          { return Video[0, 0]; }
        public VideoStats GetDualVideoIn()          { return Video[1, 0]; }
        public AudioStats GetMainAudioOut()         { return Audio[1]; }
        public AudioStats GetMainAudioIn()          { return Audio[0]; }

        //set methods
        private VideoStats SetMainVideoOut(VideoStats newStats)  { return Video[0, 1] = newStats; }
        private VideoStats SetDualVideoOut(VideoStats newStats)  { return Video[1, 1] = newStats; }
        private VideoStats SetMainVideoIn(VideoStats newStats)   { return Video[0, 0] = newStats; }
        private VideoStats SetDualVideoIn(VideoStats newStats)   { return Video[1, 0] = newStats; }
        private AudioStats SetMainAudioOut(AudioStats newStats)  { return Audio[1] = newStats; }
        private AudioStats SetMainAudioIn(AudioStats newStats)   { return Audio[0] = newStats; }

        /// <summary>
        /// True when any of the four video slots has been created, regardless of whether its fields
        /// hold data.
        /// </summary>
        public bool HasVideo()
        {
            if (GetMainVideoOut() == null && GetDualVideoOut() == null
                && GetMainVideoIn() == null && GetDualVideoIn() == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Likewise true when either audio slot exists.
        /// </summary>
        public bool HasAudio()
        {
            if (GetMainAudioOut() == null && GetMainAudioIn() == null)
                return false;
            else
                return true;
        }

        public bool IsActive
        {
            get { return bActive; }
            set { bActive = value; }
        }

        /// <summary>
        /// Scans the video slots row by row, main before dual and in before out, then the audio
        /// slots, and returns the first whose ChannelID equals the id's decimal text; the result is
        /// typed object, so callers cast it to VideoStats or AudioStats. Returns null when no slot
        /// matches.
        /// </summary>
        public object FindStatsWithChannelId(int channeId)
        {
            for (int i = Video.GetLowerBound(0); i <= Video.GetUpperBound(0); i++)
            {
                for (int j = Video.GetLowerBound(1); j <= Video.GetUpperBound(1); j++)
                {
                    VideoStats videoStats = Video[i, j];
                    if (videoStats != null && videoStats.ChannelID == channeId.ToString())
                        return videoStats;
                }
            }

            foreach (AudioStats audioStats in Audio)
            {
                if (audioStats != null && audioStats.ChannelID == channeId.ToString())
                    return audioStats;
            }

            return null;
        }

        /// <summary>
        /// Only stats whose channel id already exists here are updated; channels present only in
        /// newChannelInfo are ignored rather than added, so slots must first be created through the
        /// Validate methods. Any exception, such as a non-numeric ChannelID making Convert.ToInt32
        /// throw, is logged and ends the merge, leaving fields merged so far already updated.
        /// </summary>
        public void MergeChannelStatus(ChannelStatus newChannelInfo)
        {
            try
            {

                for (int i = newChannelInfo.Video.GetLowerBound(0); i <= newChannelInfo.Video.GetUpperBound(0); i++)
                {
                    for (int j = newChannelInfo.Video.GetLowerBound(1); j <= newChannelInfo.Video.GetUpperBound(1); j++)
                    {
                        VideoStats videoStats = newChannelInfo.Video[i,j];
                        if (videoStats != null)
                        {
                            // The channel id is parsed back to int because FindStatsWithChannelId
                            // takes an int and compares by its string form.
                            VideoStats videoStatsToUpdate = (VideoStats)FindStatsWithChannelId(Convert.ToInt32(videoStats.ChannelID));
                            if (videoStatsToUpdate != null)
                            {
                                MergeStats(videoStatsToUpdate, videoStats);
                            }
                        }
                    }
                }

                foreach (AudioStats audioStats in newChannelInfo.Audio)
                {
                    if (audioStats != null)
                    {
                        AudioStats audioStatsToUpdate = (AudioStats)FindStatsWithChannelId(Convert.ToInt32(audioStats.ChannelID));
                        if (audioStatsToUpdate != null)
                        {
                            MergeStats(audioStatsToUpdate, audioStats);
                        }
                    }
                }
            }
            catch (Exception e) { logger.Error(e, "MergeChannelStatus: error merging."); }
        }

        /// <summary>
        /// Walks the public fields of the existing object and, for each field the new object also
        /// has, copies the new value unless it is an empty string. For example, an existing Rate
        /// "512" with a new Rate "" stays "512", while a new Jitter "3" replaces the old value.
        /// Every field is read as a string; a failure on one field is logged and the loop moves to
        /// the next.
        /// </summary>
        private void MergeStats(object existingStats, object newStats)
        {
            foreach (FieldInfo fieldInfo in existingStats.GetType().GetFields())
            {
                FieldInfo newFieldInfo = newStats.GetType().GetField(fieldInfo.Name);
                if (newFieldInfo != null)
                {
                    try
                    {
                        var fieldValue = (string)newFieldInfo.GetValue(newStats);
                        if (fieldValue != "")
                        {
                            fieldInfo.SetValue(existingStats, fieldValue);
                        }
                        // Logged for every matched field, including empty values that were not
                        // copied.
                        logger.Trace("         {0}:{1}", fieldInfo.Name, fieldValue);
                    }
                    catch (Exception e) { logger.Error(e, "error merging field: {0}.", fieldInfo.Name); }
                }
            }
        }

    }

    /// <summary>
    /// All fields start as empty strings so a merge can tell unset values from reported ones.
    /// </summary>
    public class VideoStats
    {
        public string ChannelID;
        public string Protocol;
        public string Resolution;
        public string Rate;
        public string DynamicRate;
        public string PacketLoss;
        public string Jitter;
        public string RSVP;
        public string LocalIPAddress;
        public string RemoteIPAddress;
        public string TotalPackets;
        public string PacketsDropped;
        public string ResolutionX;

        public VideoStats()
        {
            ChannelID = "";
            Protocol = "";
            Resolution = "";
            ResolutionX = "";
            Rate = "";
            DynamicRate = "";
            PacketLoss = "";
            Jitter = "";
            RSVP = "";
            LocalIPAddress = "";
            RemoteIPAddress = "";
            TotalPackets = "";
            PacketsDropped = "";
        }
    }

    /// <summary>
    /// Same empty-string defaults as VideoStats; fields are matched by name, not order, when
    /// merging.
    /// </summary>
    public class AudioStats
    {
        public string ChannelID;
        public string Protocol;
        public string Resolution;
        public string Rate;
        public string RemoteIPAddress;
        public string LocalIPAddress;
        public string RSVP;
        public string DynamicRate;
        public string TotalPackets;
        public string PacketLoss;
        public string Jitter;
        public string PacketsDropped;

        public AudioStats()
        {
            ChannelID = "";
            Protocol = "";
            Resolution = "";
            Rate = "";
            RemoteIPAddress = "";
            LocalIPAddress = "";
            RSVP = "";
            DynamicRate = "";
            TotalPackets = "";
            PacketLoss = "";
            Jitter = "";
            PacketsDropped = "";
        }
    }

    /// <summary>
    /// ToString yields the raw report text, or null when data was never set.
    /// </summary>
    public class CEBaseDataMonitorReport
    {
        public int id;      // report id and update period
        public string data; // report data

        public override string ToString()
        {
            return data;
        }
    }

    /// <summary>
    /// Same raw-text wrapper without an id.
    /// </summary>
    internal class VVXCallStatsReport
    {
        public string data; // report data

        public override string ToString()
        {
            return data;
        }
    }

    internal class VVXConfigurationReport
    {
        public string data; // report data

        public override string ToString()
        {
            return data;
        }
    }
}
