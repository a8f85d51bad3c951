/*
 * Reads call data from a D3 codec's command channel for monitoring. RequestData() builds up one
 * snapshot across polls: each reported call is matched by numeric id, new calls are added, and
 * known ones are updated field by field through reflection, until Clear drops one call or all of
 * them. Per-call queries, call-active checks, microphone status, pings and call polling go
 * straight to the driver's channels. The channel is chosen by ConnectionProtocol, which setting
 * Parent fills from the driver definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using Newtonsoft.Json.Linq;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class D3MonitorInterface : ICodecDataMonitorInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Accumulated view of all calls seen so far; it persists across RequestData calls and is
        /// replaced only by Clear(-1).
        /// </summary>
        private EndpointSnapshotCQR snapshot = new EndpointSnapshotCQR();
        private ICodecDriver _parent;

        public XstCommandChannelProtocol ConnectionProtocol { get; set; }

        public ICodecDriver Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                // A parent that is not a D3CodecDriver leaves ConnectionProtocol unchanged.
                if (Parent is D3CodecDriver)
                    this.ConnectionProtocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            }
        }

        public object RequestData()
        {
            logger.Trace(LogHelper.LogMethod() + " started.");

            List<object> liResult = ((D3CodecDriver)Parent).commandChannel[this.ConnectionProtocol].DataMonitor();

            if (liResult == null || liResult.Count == 0)
                return null;

            foreach (object ep in liResult)
            {
                // The channel may return whole snapshots or bare calls; a bare item is treated as
                // a one-call list, so both shapes are handled the same way.
                foreach (Call call in ep is EndpointSnapshotCQR ? ((EndpointSnapshotCQR)ep).calls : new List<Call> { (Call)ep })
                {
                    // Ids are compared after Convert.ToInt32, so stored and reported ids match by
                    // numeric value even if their runtime types differ.
                    Call Res = FindCall(Convert.ToInt32(call.id), snapshot);
                    if (Res == null)
                        snapshot.calls.Add(call);
                    else
                        MergeWith(Res, call);
                }
            }
            logger.Debug("RequestData: num calls {0}. " + LogHelper.LogLine(), snapshot.calls.Count);
            // The same snapshot object is returned each time, so callers holding it see later
            // merges into it.
            return snapshot;
        }

        public object RequestData(int callIndex, int callId)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: callIndex: (" + callIndex + "), callId: (" + callId + ")";
            logger.Trace(msg);

            if (!((ID3CodecDriver)Parent).commandChannel.ContainsKey(this.ConnectionProtocol))
                return null;

            ID3CommandChannel cmdChannel = ((ID3CodecDriver)Parent).commandChannel[this.ConnectionProtocol];

            // Call index and id go to the channel together. The first returned record is the base
            // and later ones fill it in; for example, three records merge record 2 and then record
            // 3 into record 1.
            List<object> liResult = cmdChannel.DataMonitor(new object[] { callIndex, callId });

            if (liResult == null || liResult.Count == 0)
                return null;

            if( liResult.Count > 1 )
                for( int i = 1; i < liResult.Count; i++)
                    MergeCallDetails(liResult[0], liResult[i]);

            return liResult[0];
        }

        public void Clear(int callID)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: callID: (" + callID + ")";
            logger.Trace(msg);

            // -1 means all calls, and a fresh snapshot replaces the old one; an id not in the
            // snapshot is ignored.
            if (callID == -1)
            {
                snapshot = new EndpointSnapshotCQR();
                return;
            }

            Call cl = FindCall(callID, snapshot);
            if (cl != null)
                snapshot.calls.Remove(cl);
        }

        public bool? IsCallExist(int callId)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: callId: (" + callId + ")";
            logger.Trace(msg);

            ID3CommandChannel cmdChannel = ((ID3CodecDriver)Parent).commandChannel[this.ConnectionProtocol];

            object isActiveValue = cmdChannel.ExecCommand("IsCallActive", callId);
            if (isActiveValue != null)
            {
                var isActive = (object[])isActiveValue;
                if (isActive != null)
                {
                    // The first reply element is unboxed as bool; a missing or empty reply yields
                    // null, meaning unknown rather than false.
                    var value = isActive.FirstOrDefault();
                    if (value != null)
                    {
                        return (bool)value;
                    }
                }
            }
            return null;
        }

        private Call FindCall(int CallID, EndpointSnapshotCQR ep)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: CallID: (" + CallID + "), ep: (empty - " + (ep == null) + ")";
            logger.Trace(msg);

            foreach (Call res in ep.calls)
            {
                if (Convert.ToInt32(res.id) == CallID)
                    return res;
            }
            return null;
        }

        internal void Print<T>(T data)
        {
            Console.WriteLine("------------- Print Snapshot");
            foreach (PropertyInfo pi in data.GetType().GetProperties())
            {
                object val = pi.GetGetMethod().Invoke(data, null);
                Console.WriteLine("         {0} : {1}", pi.Name, val);
            }
        }

        /// <summary>
        /// Copies values from secondary into primary by matching public field names, so the two may
        /// be different types. Per field: a null primary takes the secondary value, and a null
        /// secondary keeps the primary. An int is taken unless it is -1, so 30 stays 30 against -1
        /// but becomes 45 against 45. A string is taken, a Channel merges recursively, and any
        /// other type keeps the primary value.
        /// </summary>
        internal void MergeCallDetails<T>(T primary, T secondary)
        {
            logger.Trace("Merging call details...");

            // Use reflection to merge call details
            foreach (FieldInfo fi in primary.GetType().GetFields())
            {
                var seccondaryFi = secondary.GetType().GetField(fi.Name);
                 if(seccondaryFi != null)
                 {
                     var fiValue = fi.GetValue(primary);
                     var sValue = seccondaryFi.GetValue(secondary);
                     try
                     {
                         
                         if (fiValue == null && sValue != null)
                         {                            
                              fi.SetValue(primary, sValue);
                         }
                         else if (sValue == null)
                         {
                             continue;
                         }
                         else if (fiValue.GetType() == typeof(int))
                         {
                             if ((int)sValue != -1)
                                fi.SetValue(primary, sValue);
                         }
                         else if (fiValue.GetType() == typeof(String))
                         {
                             if (sValue != null)
                                 fi.SetValue(primary, sValue);
                         }
                         else if (fiValue.GetType() == typeof(Channel))
                         {
                             if (sValue != null)
                             {
                                 MergeCallDetails(fiValue, sValue);
                             }
                         }
                     }
                     catch (Exception ex)
                     {
                         // A failing field is logged and skipped so the remaining fields still
                         // merge.
                         logger.Error(ex, "MergeCallDetails: error merging field: {0}.", fi.Name);
                     }
                 }
            }
        }

        /// <summary>
        /// Applies the same rules as MergeCallDetails, but it reads secondary through primary's
        /// FieldInfo, so both must be of the same type. Its type checks use the declared field type
        /// rather than the value's runtime type.
        /// </summary>
        internal void MergeWith<T>(T primary, T secondary)
        {
            logger.Trace(LogHelper.LogMethod() + " started.");

            // Use reflection to merge calls
            foreach (FieldInfo pi in primary.GetType().GetFields())
            {
                object getpi = pi.GetValue(primary);
                object getsec = pi.GetValue(secondary);

                if (getpi == null)
                {
                    pi.SetValue(primary, getsec);
                }
                else if (getsec == null)
                {
                    continue;
                }
                if (pi.FieldType == typeof(int))
                {
                    if ((int)getsec != -1)
                        pi.SetValue(primary, getsec);
                }
                else if (pi.FieldType == typeof(String))
                {
                    if (getsec != null)
                        pi.SetValue(primary, getsec);
                }
                else if (pi.FieldType == typeof(Channel))
                {
                    if (getpi == null)
                        pi.SetValue(primary, getsec);
                    else if (getsec != null)
                        MergeWith(getpi, getsec);
                }
            }
        }

        public void PingCommandChannel()
        {
            logger.Trace(LogHelper.LogMethod() + " started.");
            var cmdChannel = ((ID3CodecDriver)Parent).commandChannel[this.ConnectionProtocol];
            if (cmdChannel != null)
            {
                cmdChannel.Ping();
            }
        }

        public void PingFeedbackChannel()
        {
            logger.Trace(LogHelper.LogMethod() + " started.");
            var fbChannel = ((D3CodecDriver)Parent).feedbackChannel;
            if (fbChannel != null)
            {
                fbChannel.Ping();
            }
        }

        public AudioInfo GetAudioInfo()
        {
            AudioInfo audioInfo = new AudioInfo();

            // Uses the definition's default protocol directly rather than the ConnectionProtocol
            // property.
            XstCommandChannelProtocol ConnectionProtocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            var microphoneStatus = (object[])((D3CodecDriver)Parent).commandChannel[ConnectionProtocol].ExecCommand("MicrophoneConnectionStatus");

            audioInfo.MicrophoneConnectionStatus = new List<MicStatus>();

            if (microphoneStatus != null)
            {
                for (int i = 0; i < microphoneStatus.Length; i++)
                {
                    // An "Error" entry ends the list and entries after it are not reported; for
                    // example, Connected, NotConnected, Error, Connected gives two microphones.
                    if (((MicStatus)microphoneStatus[i]).connected == "Error")
                        break;

                    ((MicStatus)microphoneStatus[i]).Connected = ((MicStatus)microphoneStatus[i]).connected == "Connected";
                    audioInfo.MicrophoneConnectionStatus.Add((MicStatus)microphoneStatus[i]);
                }
            }
            return audioInfo;
        }

        public CallStatsEntry[] PollCalls()
        {
            CallStatsEntry[] callStatsEntries = null;
            logger.Trace(LogHelper.LogMethod() + " started.");
            var cmdChannel = ((ID3CodecDriver)Parent).commandChannel[this.ConnectionProtocol];
            if (cmdChannel != null) 
            {
                // Null, not an empty array, is returned when the channel is missing.
                callStatsEntries=cmdChannel.PollCalls();
            }
            return callStatsEntries;
        }
    }
}
