using System;
using NLog;
using Newtonsoft.Json;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    /// <summary>
    /// Call Interface that the driver. 
    /// This interface includes call control method related to dial, hangup, volume, mute and presentation.
    /// To get such control act, this method sends the command through the driver's command channel.
    /// </summary>
    class D3CodecCallInterface : ICodecCallInterface
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Every method in this class casts Parent to D3CodecDriver, so only that driver type can
        /// be assigned here.
        /// </summary>
        public ICodecDriver Parent { get; set; }

        /// <summary>
        /// Parent stays unset here and must be assigned by the owning driver before the first
        /// command.
        /// </summary>
        public D3CodecCallInterface()
        {

        }

        #region dial method
        /// <summary>
        /// This method is used to dial. 
        /// </summary>
        /// <param name="number"></param>
        /// <param name="callRate"></param>
        /// <param name="pin"></param>
        public void Dial(string number, string callRate, string pin)
        {
            // A non-empty pin is logged as "****" so it never reaches the trace log; a null or
            // empty pin is logged as it is, which only shows that no pin was given.
            logger.Trace("{0} started. Parameters: number: ({1}), callRate: ({2}), pin: ({3})", LogHelper.LogMethod("Dial"), number, callRate, String.IsNullOrEmpty(pin) ? pin : "****");
            // Parent must be a D3CodecDriver before any call method runs; the cast throws if it is
            // another driver type, and a null Parent throws as well. The default protocol is
            // looked up again on every call, so a change to the driver definition applies to the
            // next command.
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("Dial", number, pin);
        }
        /// <summary>
        /// This method is used to dial Audio number
        /// This API only works on Endpoint.
        /// 
        /// The number is dialed with the codec's default parameters; the call protocol is only logged.
        /// 
        /// Arguments :
        /// number
        /// CallProtocol.[Any|SIP|H323]
        /// </summary>
        /// <param name="number"></param>
        /// <param name="callProtocol"></param>
        public void DialAudio(string number, CallProtocol callProtocol)
        {
            // Unlike Dial, no pin is sent here, only the number.
            logger.Trace("{0} started. Parameters: number: ({1}), callProtocol: ({2})", LogHelper.LogMethod("DialAudio"), number, callProtocol);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("Dial", number);
        }
        #endregion

        #region callAccept method
        /// <summary>
        /// This method is used to accept the call
        /// </summary>
        /// <param name="id"></param>
        public void CallAccept(string id)
        {
            logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod("CallAccept"), id);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CallAccept", id);
        }
        #endregion

        #region CallReject method
        /// <summary>
        /// This method is used to reject
        /// </summary>
        /// <param name="id"></param>
        public void CallReject(string id)
        {
            logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod("CallReject"), id);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CallReject", id);
        }
        #endregion

        #region CallCancel method
        /// <summary>
        /// This method is used to cancel
        /// </summary>
        public void CallCancel(string id)
        {
            // Cancel sends the same "Disconnect" command as CallEnd, so this codec treats
            // cancelling a call and ending an established one the same way.
            logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod("CallCancel"), id);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("Disconnect", id);
        }
        #endregion

        #region callEnd method
        /// <summary>
        /// This method is used to end the call
        /// </summary>
        /// <param name="id"></param>
        public void CallEnd(string id)
        {
            logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod("CallEnd"), id);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("Disconnect", id);
        }
        #endregion

        #region disconnectAll method
        /// <summary>
        /// Disconnect all current known calls
        /// </summary>
        public void DisconnectAll()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("DisconnectAll"));
            // No call id is sent, so the command applies to every call the codec knows about, not
            // just one.
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("DisconnectAll");
        }
        #endregion

        #region Set Mute
        /// <summary>
        /// This method is used to change Mute status to Mute or Unmute
        /// </summary>
        /// <param name="mute"></param>
        public void SetAudioMute(bool mute)
        {
            logger.Trace("{0} started. Parameters: mute: ({1})", LogHelper.LogMethod("SetAudioMute"), mute);
            // The bool is passed straight to the command; this method sends no separate unmute
            // command.
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SetAudioMute", mute);
        }
        #endregion
        #region Set volume
        /// <summary>
        /// This method is used to change volume function
        /// </summary>
        /// <param name="volume"></param>
        public void SetVolume(int volume)
        {
            logger.Trace("{0} started. Parameters: volume: ({1})", LogHelper.LogMethod("SetVolume"), volume);
            // The volume is passed to the command channel as given; no range is enforced in this
            // method.
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SetVolume", volume);
        }
        #endregion
        #region Mute Video(Picture Mute)
        public void SetVideoMute(bool mute)
        {
        }
        #endregion
        #region presentation methods
        /// <summary>
        /// This method is used to call DoStartPresentation
        /// </summary>
        public void StartPresentation()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("StartPresentation"));
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("StartPresentation");
        }
        /// <summary>
        /// This method is used to call DoStartPresentationWithConnectorID
        /// </summary>
        public void StartPresentation(int connectorID)
        {
            // This overload uses a separate command name from the parameterless StartPresentation,
            // and the connector id is passed to it as given.
            logger.Trace("{0} started. Parameters: connectorID: ({1})", LogHelper.LogMethod("StartPresentation"), connectorID);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("StartPresentationWithConnectorId", connectorID);
        }
        /// <summary>
        /// This method is used to call DoStopPresentation
        /// </summary>
        public void StopPresentation()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("StopPresentation"));
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("StopPresentation");

        }
        #endregion
    }
}
