/*
 * Turns device notifications into typed events for subscribers and keeps a running record of the
 * active calls. Each public listener takes a loosely typed payload, casts or parses it, and raises
 * the matching event if anyone is subscribed. Call status and participant feedback go through a
 * private CallStatusTracker, which adds, merges or removes CallStatsEntry items by CallID; the
 * listeners then publish its list. Parent must be set before ForceFeedback,
 * ResetEndpointCallsState or VideoInfoListener run, because they reach the other codec interfaces
 * through it.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sellano.Common;
using System.Collections;
using System.Reflection;

namespace Sellano.Codec
{
    namespace D3
    {
        public class D3CodecNotificationInterface : ICodecNotificationInterface
        {

            /// <summary>
            /// Supplies the feedback and config interfaces used by ForceFeedback and
            /// VideoInfoListener. The constructor does not set it, so it must be assigned before
            /// those methods run.
            /// </summary>
            public ICodecDriver Parent { get; set; }
            /// <summary>
            /// Event fired when the video conference call state has changed
            /// </summary>

            public event GenericCallback<List<CallStatsEntry>> OnCallChange;
            /// <summary>
            /// Event fired when the MicMute state of the device has changed
            /// </summary>
            public event GenericCallback<bool> OnMicMuteChange;
            /// <summary>
            /// Event fired when the local video preview state of the device has changed
            /// </summary>
            public event GenericCallback<bool> OnSelfViewChange;
            /// <summary>
            /// Event fired when the device Sign In has changed. This event will also be triggered 
            /// when device switches unexpectedly from Main to SX mode or when device is shutting down abruptly(Power Cord)
            /// </summary>
            /// <seealso cref="ICodecNotificationInterface.OnSignInChange"/>
            public event GenericCallback<bool> OnSignInChange;
            /// <summary>
            /// Event fired when the device volume has been changed
            /// </summary>
            public event GenericCallback<int> OnVolumeChange;
            /// <summary>
            /// Event fired when the Presentation state has changed
            /// </summary>
            public event GenericCallback<PresentationStatus> OnPresentationChange;
            /// <summary>
            /// These are raised only by the private pan, tilt, zoom and focus listeners below, and
            /// each passes its integer value straight through.
            /// </summary>
            public event GenericCallback<int> OnPanChange;
            public event GenericCallback<int> OnTiltChange;
            public event GenericCallback<int> OnZoomChange;
            public event GenericCallback<int> OnFocusChange;
            public event GenericCallback<VideoInfo> OnVideoInfoChange;

            private static Logger logger = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Holds the tracked calls for this instance. It is created once in the constructor and
            /// never replaced, so the status and participant listeners always share the same list.
            /// </summary>
            private readonly CallStatusTracker _statusTracker;

            /// <summary>
            /// Starts at construction time, so video info changes in the first two seconds after
            /// construction do not trigger a query.
            /// </summary>
            private DateTime _lastQueryVideoTime = DateTime.Now;

            /// <summary>
            /// constructor
            /// </summary>
            public D3CodecNotificationInterface()
                : base()
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                _statusTracker = new CallStatusTracker();
            }



            /// <summary>
            /// Event handler for Mic mute state notification.
            /// </summary>
            /// <param name="obj"></param>
            public void MicMuteListener(bool obj)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                if (OnMicMuteChange != null)
                    OnMicMuteChange(obj);
            }

            /// <summary>
            /// Event handler for self preview state notification.
            /// </summary>
            /// <param name="obj"></param>
            public void SelfviewListener(object obj)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());
                // Unboxing requires obj to be a boxed bool; null or any other type throws before
                // the event is raised.
                bool selfViewStatus = (bool)obj;
                if (OnSelfViewChange != null)
                    OnSelfViewChange(selfViewStatus);
            }

            /// <summary>
            /// Event handler for SignInState of the EndPoint.
            /// </summary>
            /// <param name="obj"></param>
            public void EndpointSignInStateListener(object obj)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                // As with self view, obj must be a boxed bool, and the value is passed on
                // unchanged.
                bool signInStatus = (bool)obj;
                if (OnSignInChange != null)
                    OnSignInChange(signInStatus);
            }
     
            /// <summary>
            /// Event handler for Endpoint Call Status notification.
            /// </summary>
            /// <param name="obj"></param>
            public void CallStatusListener(object obj)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                // A null notification leaves the tracked calls unchanged and raises no event.
                if (obj == null)
                    return;

                // The tracker is updated before the copy is made, so subscribers see a state that
                // already includes this feedback.
                _statusTracker.OnFeedback(obj);

                // Subscribers get a new list, so adding or removing items in it does not touch the
                // tracker's list, though the entries themselves are the same objects.
                List<CallStatsEntry> statusList = new List<CallStatsEntry>();
                foreach (CallStatsEntry status in _statusTracker.CallStatusList)
                    statusList.Add(status);

                if (OnCallChange != null)
                    OnCallChange(statusList);
            }

            public void ParticipantNumberListener(object obj)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                // The count arrives as a string; Convert.ToInt32 turns null into 0 and throws on
                // non-numeric text.
                string numberOfParticipants = (string)obj;
                // Only the tracked call with CallID 0 is checked; if there is none, or it is not a
                // bridge call, the notification is ignored.
                CallStatsEntry call = _statusTracker.FindCallStatsWithId(0);

                if (call != null)
                {
                    if (call.isBridgeCall)
                    {
                        int iNumParticipants = Convert.ToInt32(numberOfParticipants);
                        // The participant list is cleared for any count unless both the list and
                        // the reported count are empty. For example, 2 known participants and a
                        // count of "3" empty the list. No event is raised here.
                        if (call.callParticipants.Count == 0 && iNumParticipants == 0)
                            return;
                        call.callParticipants.Clear();
                    }
                }
            }
            /// <summary>
            /// Event handler for Endpoint CallParticipant Event.
            /// </summary>
            /// <param name="obj"></param>
            public void CallParticipantListener(object obj)
            {
                logger.Debug(string.Format("CallParticipantListener:  Enter. {0}", LogHelper.LogLine()));

                if (obj == null)
                    return;

                CallParticipant newParticipant = (CallParticipant)obj;
                logger.Debug(string.Format("CallParticipantListener: newParticipant {0}. {1}", newParticipant.DisplayName, LogHelper.LogLine()));

                // Participants are recorded only for the call with CallID 0, and only while it is
                // a connected bridge call; otherwise the notification is dropped.
                CallStatsEntry call = _statusTracker.FindCallStatsWithId(0);

                if (call != null)
                    if (call.isBridgeCall && call.Status == eCallStatus.eCallConnected)
                    {
                        // Matching uses DisplayName alone, so two participants with the same
                        // display name are treated as one and merged.
                        foreach (CallParticipant participant in call.callParticipants)
                        {
                            //Updates the participant type if there is an update for pre-occupied participants.
                            if (participant.DisplayName == newParticipant.DisplayName)
                            {
                                MergeCallParticipant(participant, newParticipant);
                                logger.Debug(string.Format("CallParticipantListener: {0} already exists. {1}", participant.DisplayName, LogHelper.LogLine()));
                                // Unlike CallStatusListener, this passes the tracker's live list
                                // rather than a copy.
                                if (OnCallChange != null)
                                    OnCallChange(_statusTracker.CallStatusList);
                                return;
                            }
                        }
                        
                        call.callParticipants.Add(newParticipant);
                        if (OnCallChange != null)
                            OnCallChange(_statusTracker.CallStatusList);
                    }

                   
                
            }
            /// <summary>
            /// Copies each public field of newParticipant onto existingParticipant when its value
            /// is a non-empty string, so a partial update keeps earlier values. Fields are matched
            /// by name against the new object's runtime type. A non-null value that is not a string
            /// fails the cast; the error is logged, that field keeps its old value, and the loop
            /// goes on.
            /// </summary>
            private void MergeCallParticipant(CallParticipant existingParticipant, CallParticipant newParticipant) 
            {
                logger.Trace("{0} started. Parameters: existingParticipant: (empty - {1}), newParticipant: (empty - {2})", LogHelper.LogMethod(), existingParticipant == null, newParticipant == null);

                foreach (FieldInfo o in existingParticipant.GetType().GetFields())
                {
                    FieldInfo newProp = newParticipant.GetType().GetField(o.Name);

                    if (newProp != null)
                    {
                        try
                        {
                            string newValue = (string)newProp.GetValue(newParticipant);
                            
                            // Null and empty strings are skipped, so an update can fill in or
                            // overwrite a field but never blank it.
                            if (newValue != null && newValue !="")
                                o.SetValue(existingParticipant, newValue);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "MergeCallParticipant: error merging field: {0}.", o.Name);
                        }
                       
                    }
                }
            }
            /// <summary>
            /// Event handler for Speaker Volume Change event of the Endpoint.
            /// </summary>
            /// <param name="value"></param>
            public void VolumeChangeListener(object value)
            {
                logger.Trace("{0} started. Parameters: value: ({1})", LogHelper.LogMethod(), value);

                // Convert.ToInt32 accepts numbers or numeric strings (for example "45" becomes 45)
                // and turns null into 0; any other input throws before the event is raised.
                int volume = Convert.ToInt32(value);
                if (OnVolumeChange != null)
                    OnVolumeChange(volume);   
            }

            /// <summary>
            /// Resets the Endpoint Calls Status
            /// </summary>
            public void ResetEndpointCallsState()
            {
                // Clearing first means feedback from the forced refresh is added as new calls
                // instead of being merged into old entries.
                _statusTracker.ResetTrackedCalls();
                ForceFeedback();
            }

            private void SpeakerChangeListener(object value)
            {
            }

            private void MicrophoneChangeListener(object value)
            {
            }
            private void ChannelStatusListener(object obj)
            {
            }
            /// <summary>
            /// Event Handler for Presentation Event.
            /// </summary>
            /// <param name="obj"></param>
            public void PresentationChangeListener(object obj)
            {
                try
                {
                    // obj must be a string or null; null and empty text return without raising an
                    // event.
                    string present = (string)obj;

                    logger.Trace("{0} started. Parameters: obj: ({1})", LogHelper.LogMethod(), present);

                    if (String.IsNullOrEmpty(present))
                        return;

                    // Parsing ignores case and matches PresentationStatus member names. Unknown
                    // text throws ArgumentException, which is logged below and rethrown to the
                    // caller.
                    PresentationStatus presutils = (PresentationStatus)Enum.Parse(typeof(PresentationStatus), present, true);

                    if (OnPresentationChange != null)
                        OnPresentationChange(presutils);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error parsing presentation feedback.");
                    throw;
                }
            }
            /// <summary>
            /// Passes the value straight to OnPanChange subscribers; the tilt, zoom and focus
            /// listeners below work the same way.
            /// </summary>
            private void PanChangeListener(int value)
            {
                logger.Trace("{0} started. Parameters: value: (empty - {1})", LogHelper.LogMethod(), value);

                if (OnPanChange != null)
                    OnPanChange(value);
            }
            private void TiltChangeListener(int value)
            {
                logger.Trace("{0} started. Parameters: value: (empty - {1})", LogHelper.LogMethod(), value);

                if (OnTiltChange != null)
                    OnTiltChange(value);
            }
            private void ZoomChangeListener(int value)
            {
                logger.Trace("{0} started. Parameters: value: (empty - {1})", LogHelper.LogMethod(), value);

                if (OnZoomChange != null)
                    OnZoomChange(value);
            }
            private void FocusChangeListener(int value)
            {
                logger.Trace("{0} started. Parameters: value: (empty - {1})", LogHelper.LogMethod(), value);

                if (OnFocusChange != null)
                    OnFocusChange(value);
            }
            public void VideoInfoListener(object value)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                if (OnVideoInfoChange != null)
                    //this event gets raised every time someone changes the video layout.  We do not 
                    //need to pop the information on every change so wait until two seconds after the last query to query again
                    if (_lastQueryVideoTime.AddSeconds(2) < DateTime.Now)
                    {

                        // The subscribed delegate is handed to QueryVideoInfo rather than being
                        // invoked here.
                        Parent.GetInterface<ICodecConfigInterface>().QueryVideoInfo(OnVideoInfoChange);
                        // The timestamp is taken after the query call, so the two seconds count
                        // from when QueryVideoInfo returns.
                        _lastQueryVideoTime = DateTime.Now;
                    }
            }

            /// <summary>
            /// this method will force all the attached http feedbacks to check for status, and will fire delegates as appropriate
            /// </summary>
            public void ForceFeedback()
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                Parent.GetInterface<ICodecFeedbackInterface>().ForceFeedback();
            }
            /// <summary>
            /// Works like ForceFeedback but passes param through unchanged to the feedback
            /// interface, which defines its meaning.
            /// </summary>
            public void ForceFeedback(string param)
            {
                logger.Trace("{0} started. Parameters: param: ({1})", LogHelper.LogMethod(), param);
                Parent.GetInterface<ICodecFeedbackInterface>().ForceFeedback(param);
            }


           

            public void Dispose()
            {
            }
        }


        /************************************************************************************************************
		 *  Call Status Logic
		************************************************************************************************************/
        class CallStatusTracker
        {
            /// <summary>
            /// Holds the current calls, with at most one entry per CallID when added through
            /// UpdateCallStatusList; later feedback updates entries in place by merging.
            /// </summary>
            public List<CallStatsEntry> CallStatusList;
            /// <summary>
            /// Keyed by RemoteNumberStr. A call's key is removed when that call is removed, and the
            /// whole table is cleared on reset.
            /// </summary>
            public Hashtable participantHashTable;

            private int CallIdCounter;


            private static Logger logger = LogManager.GetCurrentClassLogger();

            public CallStatusTracker()
            {
                logger.Trace("Call Status Tracker starting...");
                CallStatusList = new List<CallStatsEntry>();
                participantHashTable = new Hashtable();
            }

            /// <summary>
            /// obj is either a single CallStatsEntry or a List&lt;object&gt; whose items are all
            /// CallStatsEntry; any other type throws InvalidCastException.
            /// </summary>
            public void OnFeedback(object obj)
            {
                logger.Trace("CallStatusTracker: OnFeedback");

                if (obj is CallStatsEntry)
                {
                    UpdateCallStatusList((CallStatsEntry)obj);
                }
                else
                {
                    List<object> feedbacks = (List<object>)obj;
                    // An empty list means there are no calls, so every tracked call is dropped,
                    // while participantHashTable is left as it is.
                    if (feedbacks.Count == 0)
                    {
                        CallStatusList.Clear();
                        return;
                    }
                    else
                        foreach (CallStatsEntry x in feedbacks)
                            UpdateCallStatusList(x);
                }
            }

            public void ResetTrackedCalls()
            {
                logger.Trace("CallStatusTracker: ResetTrackedCalls");

                // Both collections are cleared so that no entry or participant key survives from
                // before the reset.
                participantHashTable.Clear();
                CallStatusList.Clear();
            }

            private void UpdateCallStatusList(CallStatsEntry newStatsEntry)
            {
                logger.Trace("{0} started. Parameters: newStatsEntry: (empty - {1})", LogHelper.LogMethod(), newStatsEntry == null);

                if (CallIdCounter == (Int32.MaxValue - 1))
                    CallIdCounter = 0;

                // Entries are matched on CallID. A new ID whose first report is already
                // disconnected or cleared out is never added.
                CallStatsEntry existingCallStatus = FindCallStatsWithId(newStatsEntry.CallID);

                if (existingCallStatus == null)
                {
                    if (newStatsEntry.Status != eCallStatus.eCallDisconnected && newStatsEntry.Status != eCallStatus.eCallClearOut)
                        CallStatusList.Add(newStatsEntry);
                }
                else
                {
                    ArrayList deleteList = new ArrayList();


                    // The loop finds the matched entry in the list. A disconnect or clear-out
                    // queues it for removal; any other status merges the new data into it.
                    for (int i = 0; i < CallStatusList.Count; i++)
                    {
                        if (CallStatusList[i].CallID == existingCallStatus.CallID)
                        {
                            if (newStatsEntry.Status == eCallStatus.eCallDisconnected || newStatsEntry.Status == eCallStatus.eCallClearOut)
                            {
                                // Removal is deferred to the loop below, so the list is not
                                // changed while it is being indexed.
                                deleteList.Add(existingCallStatus);
                                break;
                            }
                            else
                            {
                                mergeCallStats(ref existingCallStatus, newStatsEntry);
                                break;
                            }
                        }
                    }

                    foreach (CallStatsEntry obj in deleteList)
                    {
                        // The participant table key for the call's remote number is dropped
                        // together with the call.
                        if (participantHashTable.ContainsKey(obj.RemoteNumberStr))
                        {
                            participantHashTable.Remove(obj.RemoteNumberStr);

                        }
                        CallStatusList.Remove(obj);
                    }
                }

                // Each connected call without a start time gets the current UTC time once. Merges
                // never touch StartTime, so it marks when the tracker first saw the call
                // connected.
                foreach (CallStatsEntry status in CallStatusList)
                {
                    if (status.Status == eCallStatus.eCallConnected)
                        if (status.StartTime == DateTime.MinValue)
                            status.StartTime = DateTime.UtcNow;
                }
            }

            /// <summary>
            /// Copies the non-empty fields of newCall onto existingCall, so partial feedback keeps
            /// earlier values. Status is taken unless it is disconnected, and isBridgeCall can only
            /// be set to true, never back to false. Because CallStatsEntry is a class, the changes
            /// land on the entry already in CallStatusList.
            /// </summary>
            private void mergeCallStats(ref CallStatsEntry existingCall, CallStatsEntry newCall)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());

                if (newCall.Status != eCallStatus.eCallDisconnected)
                    existingCall.Status = newCall.Status;
                if (!string.IsNullOrEmpty(newCall.DisplayName))
                    existingCall.DisplayName = newCall.DisplayName;
                if (!string.IsNullOrEmpty(newCall.RemoteNumberStr))
                    existingCall.RemoteNumberStr = newCall.RemoteNumberStr;
                if (!string.IsNullOrEmpty(newCall.Address))
                    existingCall.Address = newCall.Address;
                if (!string.IsNullOrEmpty(newCall.CallType))
                    existingCall.CallType = newCall.CallType;
                if (!string.IsNullOrEmpty(newCall.CallSetupProtocol))
                    existingCall.CallSetupProtocol = newCall.CallSetupProtocol;
                if (!string.IsNullOrEmpty(newCall.CallRate))
                    existingCall.CallRate = newCall.CallRate;
                if (!string.IsNullOrEmpty(newCall.Duration))
                    existingCall.Duration = newCall.Duration;
                if (newCall.isBridgeCall)
                    existingCall.isBridgeCall = newCall.isBridgeCall;
            }

            /// <summary>
            /// A linear scan that returns the first entry with the given ID, or null when the list
            /// is empty or no ID matches.
            /// </summary>
            public CallStatsEntry FindCallStatsWithId(int callId)
            {
                logger.Trace("{0} started. Parameters: callId: ({1})", LogHelper.LogMethod(), callId);
                if (CallStatusList.Count == 0)
                    return null;

                for (int i = 0; i < CallStatusList.Count; i++)
                {
                    CallStatsEntry callStatus = CallStatusList[i];
                    if (callStatus.CallID == callId)
                        return callStatus;
                }

                return null;
            }
        }
    }
}
