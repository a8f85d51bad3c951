using System;
using System.Collections.Generic;
using NLog;
using Sellano.Common;

namespace Sellano.Codec
{
	/// <summary>
	/// Implementation of our minimal codec interface.
	/// </summary>
	internal class CodecBasicInterfaceImpl : ICodecBasicInterface
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Set only by Dial. Together with _callStartTime it decides how a connected call is
		/// classified.
		/// </summary>
		private string _calledAddress;
		private DateTime _callStartTime;
		/// <summary>
		/// Call list from the previous notification, used to detect ended calls. It is null until
		/// the first notification arrives.
		/// </summary>
		private List<CallStatsEntry> _callPrevInfo;

		#region Codec Events

		public event GenericCallback<CallStatsEntry> OnIncomingCall;
		public event GenericCallback<CallStatsEntry> OnOutgoingCallRinging;
		public event GenericCallback<CallStatsEntry> OnOutgoingCallEstablished;
		public event GenericCallback<CallStatsEntry> OnExistingCall;
		public event GenericCallback<CallStatsEntry> OnCallEnded;

		public event GenericCallback<bool> OnMicMuteChange;
		public event GenericCallback<bool> OnSelfViewChange;
		public event GenericCallback<int> OnVolumeChange;
		public event GenericCallback<PresentationStatus> OnPresentationChange;

		#endregion

		public ICodecDriver Parent { get; set; }

		/// <summary>
		/// Constructor for codec implementation
		/// </summary>
		/// <param name="parent">Parent codec driver</param>
		public CodecBasicInterfaceImpl(ICodecDriver parent)
		{
			_logger.Trace("CodecBasicInterfaceImpl starting...");
			// Must be assigned before Init, which reads Parent to attach the handlers.
			Parent = parent;
			Init();
		}

		/// <summary>
		/// Initializes the basic codec interface
		/// </summary>
		private void Init()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			// Attach events on callback functions
			ICodecNotificationInterface cni = Parent.GetInterface<ICodecNotificationInterface>();

			cni.OnCallChange += OnCallStatusFired;
			cni.OnMicMuteChange += OnMicMuteChangeFired;
			cni.OnSelfViewChange += OnSelfviewChangeFired;
			cni.OnVolumeChange += OnVolumeChangeFired;
			cni.OnPresentationChange += OnPresentationChangeFired;
		}

		/// <summary>
		/// Unregisters this driver.
		/// </summary>
		public void Unregister()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			ICodecNotificationInterface cni = Parent.GetInterface<ICodecNotificationInterface>();
			// Removal matches by target and method, so this list must mirror Init. Parent must
			// also return the same notification interface. Otherwise this instance stays attached
			// and keeps raising events.
			cni.OnCallChange -= OnCallStatusFired;
			cni.OnMicMuteChange -= OnMicMuteChangeFired;
			cni.OnSelfViewChange -= OnSelfviewChangeFired;
			cni.OnVolumeChange -= OnVolumeChangeFired;
			cni.OnPresentationChange -= OnPresentationChangeFired;
		}

		/// <summary>
		/// Classifies each entry of the codec's call list and raises the matching event. It then
		/// compares the list with the previous one to detect calls that disappeared. A null list
		/// throws at the first loop. An empty list reports every previously known call as ended.
		/// </summary>
		private void OnCallStatusFired(List<CallStatsEntry> callinfo)
		{
			foreach (CallStatsEntry c in callinfo)
			{
				// Incoming and alerting events are raised again on every notification that still
				// carries that status, not just on the change.
				if (c.Status == eCallStatus.eCallIncoming)
				{
					// Incoming call, other party is dialing out.
					if (OnIncomingCall != null)
					{
						OnIncomingCall(c);
					}
				}
				else if (c.Status == eCallStatus.eCallAlerting)
				{
					// Outgoing call, other party is ringing
					if (OnOutgoingCallRinging != null)
					{
						OnOutgoingCallRinging(c);
					}
				}
				else if ((c.Status == eCallStatus.eCallConnected) && (DateTime.Now <= _callStartTime.AddMinutes(10)))
				{
					// Call has connected.  Are we calling a known Ip address, or does this look like an existing call that was in progress?
					if (c.RemoteNumberStr.Contains(_calledAddress))
					{
						// Looks like the known address we just dialed
						if (OnOutgoingCallEstablished != null)
						{
							// Connected entries raise an event only within 10 minutes of the last
							// Dial. Before any Dial, _callStartTime is the default DateTime, so
							// the time test fails first and Contains is never reached with a null
							// address. The match is a substring test, so dialing 1234 also matches
							// a remote number of 5551234. Inside the window this fires on every
							// notification while the call stays connected.
							OnOutgoingCallEstablished(c);
						}
					}
					else
					{
						// Codec picked up a call that was in progress
						if (OnExistingCall != null)
						{
							// Same 10-minute window applies, so a call picked up long after the
							// last Dial raises neither event.
							OnExistingCall(c);
						}
					}
				}
			}

			// Check if a call disconnect is needed
			if (_callPrevInfo != null)
			{
				// On the first notification there is no previous list, so no ended events can
				// fire.
				foreach (CallStatsEntry cOld in _callPrevInfo)
				{
					CallStatsEntry cNewFound = null;

					foreach (CallStatsEntry cNew in callinfo)
					{
						if (cNew.CallID == cOld.CallID)
						{
							// Only presence matters here, so any non-null value works as the
							// "still active" marker.
							cNewFound = cOld;
							break;
						}
					}

					// The call disconnected
					if (cNewFound == null)
					{
						// The status is changed on the entry kept from the previous notification,
						// before subscribers see it in OnCallEnded.
						cOld.Status = eCallStatus.eCallDisconnected;

						if (OnCallEnded != null)
						{
							OnCallEnded(cOld);
						}

						_logger.Debug("Ended call with: {0}. {1}", cOld.RemoteNumberStr, LogHelper.LogLine());
					}
				}
			}

			// Save the call statuses for the next cycle to compare
			_callPrevInfo = new List<CallStatsEntry>(callinfo);
		}

		/// <summary>
		/// These forwarders pass the value on unchanged. With no subscribers the notification is
		/// dropped.
		/// </summary>
		private void OnMicMuteChangeFired(bool val)
		{
			if (OnMicMuteChange != null)
			{
				OnMicMuteChange(val);
			}
		}

		private void OnSelfviewChangeFired(bool obj)
		{
			if (OnSelfViewChange != null)
			{
				OnSelfViewChange(obj);
			}
		}

		private void OnVolumeChangeFired(int value)
		{
			if (OnVolumeChange != null)
			{
				OnVolumeChange(value);
			}
		}

		private void OnPresentationChangeFired(PresentationStatus ps)
		{
			if (OnPresentationChange != null)
			{
				OnPresentationChange(ps);
			}
		}

		#region Commandable functions

		/// <summary>
		/// Dials out to the other location.
		/// </summary>
		/// <param name="address">Address to dial</param>
		public void Dial(string address)
		{
			_logger.Trace("{0} started. Parameters: address: ({1})", LogHelper.LogMethod(), address);

			Parent.GetInterface<ICodecCallInterface>().Dial(address, null, null);

			// Remember the address we called and the time at point - we may receive false incoming msgs from the codec just after dialing
			_calledAddress = "";
			_callStartTime = new DateTime();
			// Starts the 10-minute window used to classify connected calls. The dial command has
			// already been sent at this point.
			_calledAddress = address;
			_callStartTime = DateTime.Now;
		}

		/// <summary>
		/// Answer the specified incoming call
		/// </summary>
		/// <param name="id">Id to accept</param>
		public void CallAccept(string id)
		{
			_logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod(), id);

			Parent.GetInterface<ICodecCallInterface>().CallAccept(id);
		}

		/// <summary>
		/// Reject the specified incoming call
		/// </summary>
		/// <param name="id">Id to reject</param>
		public void CallReject(string id)
		{
			_logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod(), id);

			Parent.GetInterface<ICodecCallInterface>().CallReject(id);
		}

		/// <summary>
		/// Cancel the specified outgoing call
		/// </summary>
		/// <param name="id">Id to cancel</param>
		public void CallCancel(string id)
		{
			_logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod(), id);

			Parent.GetInterface<ICodecCallInterface>().CallCancel(id);
		}

		/// <summary>
		/// Ends the specified call
		/// </summary>
		/// <param name="id">Id to end</param>
		public void CallEnd(string id)
		{
			_logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod(), id);

			Parent.GetInterface<ICodecCallInterface>().CallEnd(id);
		}

		/// <summary>
		/// Ends all calls
		/// </summary>
		public void DisconnectAll()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			Parent.GetInterface<ICodecCallInterface>().DisconnectAll();
		}

		/// <summary>
		/// Sets selfview on or off
		/// </summary>
		/// <param name="on">Selfview on or off</param>
		public void SetSelfview(bool on)
		{
			_logger.Trace("{0} started. Parameters: on: ({1})", LogHelper.LogMethod(), on);

			Parent.GetInterface<ICodecConfigInterface>().SetSelfview(on);
		}

		/// <summary>
		/// Mute or unmute mic
		/// </summary>
		/// <param name="mute">Mute on or off</param>
		public void SetAudioMute(bool mute)
		{
			_logger.Trace("{0} started. Parameters: mute: ({1})", LogHelper.LogMethod(), mute);

			Parent.GetInterface<ICodecCallInterface>().SetAudioMute(mute);
		}

		/// <summary>
		/// Set volume level
		/// </summary>
		/// <param name="volume">Volume level 0-100</param>
		public virtual void SetVolume(int volume)
		{
			_logger.Trace("{0} started. Parameters: volume: ({1})", LogHelper.LogMethod(), volume);

			Parent.GetInterface<ICodecCallInterface>().SetVolume(volume);
		}

		/// <summary>
		/// Mute or unmute video
		/// </summary>
		/// <param name="mute">True to mute, false to unmute</param>
		public void SetVideoMute(bool mute)
		{
			_logger.Trace("{0} started. Parameters: mute: ({1})", LogHelper.LogMethod(), mute);

			Parent.GetInterface<ICodecCallInterface>().SetVideoMute(mute);
		}

		/// <summary>
		/// Activates and sends the presentation
		/// </summary>
		public void StartPresentation()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			Parent.GetInterface<ICodecCallInterface>().StartPresentation();
		}

		/// <summary>
		/// Stops the presentation
		/// </summary>
		public void StopPresentation()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			Parent.GetInterface<ICodecCallInterface>().StopPresentation();
		}

		/// <summary>
		/// Move the camera
		/// </summary>
		/// <param name="direction">Direction to move the camera</param>
		public void CameraMove(CameraDirection direction)
		{
			_logger.Trace("{0} started. Parameters: direction: ({1})", LogHelper.LogMethod(), direction.ToString());

			Parent.GetInterface<ICodecControlInterface>().CameraMove("1", direction);
		}

		/// <summary>
		/// Stops any camera movement
		/// </summary>
		public void CameraStop()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			Parent.GetInterface<ICodecControlInterface>().CameraStop("1");
		}

		/// <summary>
		/// Call to get registration information for this endpoint.
		/// </summary>
		/// <returns>Registration information retrieved from endpoint</returns>
		public RegistrationInfo GetRegistrationInfo()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			return Parent.GetInterface<ICodecConfigInterface>().GetRegistrationInfo();
		}

		/// <summary>
		/// Call to to force feedback.
		/// </summary>
		public void ForceFeedback()
		{
			_logger.Trace("{0} started.", LogHelper.LogMethod());

			Parent.GetInterface<ICodecNotificationInterface>().ForceFeedback();
		}

		#endregion
	}
}
