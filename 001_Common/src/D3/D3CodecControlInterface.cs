/*
 * Drives local and far-end camera control, presets, wake/standby and AV commands for a D3 codec by
 * sending named commands on the default-protocol channel of the D3CodecDriver held in Parent.
 * Local camera moves keep the last camera id and direction in fields that CameraStop and the
 * repeat timer read back. CameraMove must therefore precede CameraStop for the stop to name the
 * right camera and axis. When bContinuousCameraMovement is false, a one-second timer resends the
 * current move until CameraStop disposes of it. AV commands go through a dispatcher cached per
 * controller configuration.
 */
using System;
using System.Threading;

using NLog;
using NLog.Config;
using NLog.Targets;

using Newtonsoft.Json;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class D3CodecControlInterface : ICodecControlInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ICodecDriver Parent
        {
            get;
            set;
        }

        private Timer _timer;

        /// <summary>
        /// When true, a single move command is sent and CameraStop sends an explicit stop. When
        /// false, moves are repeated by the timer and no stop command is sent.
        /// </summary>
        public bool bContinuousCameraMovement = true;

        /// <summary>
        /// Last camera id and direction given to CameraMove, reused by the timer callback and by
        /// CameraStop.
        /// </summary>
        private string _cameraId;

        private CameraDirection _direction;

        private AvControl.IAvCommandDispatcher _avController;

        private AvControllerInfo _avControllerInfo;

        public void CameraMove(string cameraId, CameraDirection direction)
        {
            logger.Debug("CameraMove({0}, {1}). {2}", cameraId, direction.ToString(), LogHelper.LogLine());
            _cameraId = cameraId;
            _direction = direction;

            dispatchCameraCommand();

            // Only one timer exists at a time, so a repeated move while it runs just changes the
            // stored direction, which the next tick picks up. The first tick comes one second
            // after the immediate dispatch above.
            if (_timer == null && bContinuousCameraMovement == false)
            {
                _timer = new Timer(cameraEvent, null, 1000, 1000);
            }
        }

        public void CameraStop(string cameraId)
        {
            logger.Debug("CameraStop({0}). {1}", cameraId, LogHelper.LogLine());
            // The stop's axis comes from the stored direction, not a parameter: Up or Down gives
            // Tilt, ZoomIn or ZoomOut gives Zoom, and anything else, including Left and Right,
            // gives Pan.
            String cmdAction = "Pan";
            if (_direction.Equals(CameraDirection.Up) || _direction.Equals(CameraDirection.Down))
            {
                cmdAction = "Tilt";
            }
            else if (_direction.Equals(CameraDirection.ZoomIn) || _direction.Equals(CameraDirection.ZoomOut))
            {
                cmdAction = "Zoom";
            }

            // The stop command names the stored camera id rather than the cameraId argument,
            // followed by the axis, the direction's name and "Stop".
            if (bContinuousCameraMovement)
            {
                var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
                ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraStop", new object[] { _cameraId, cmdAction, _direction.ToString(), "Stop" });
            }

            // Disposing of and clearing the timer lets the next non-continuous move start a fresh
            // one.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void dispatchCameraCommand()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();

            // Each direction maps to a command and a word argument; for example, Up sends
            // CameraTilt with "Up". Stop goes through CameraStop, and a direction without a case
            // sends nothing.
            switch (_direction)
            {
                case CameraDirection.Stop:
                    this.CameraStop(_cameraId);
                    break;
                case CameraDirection.Left:
                    ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraPan", new Object[] { _cameraId, "Left" });
                    break;
                case CameraDirection.Right:
                    ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraPan", new Object[] { _cameraId, "Right" });
                    break;
                case CameraDirection.Up:
                    ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraTilt", new Object[] { _cameraId, "Up" });
                    break;
                case CameraDirection.Down:
                    ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraTilt", new Object[] { _cameraId, "Down" });
                    break;
                case CameraDirection.ZoomIn:
                    ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraZoom", new Object[] { _cameraId, "In" });
                    break;
                case CameraDirection.ZoomOut:
                    ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("CameraZoom", new Object[] { _cameraId, "Out" });
                    break;
            }
        }

        /// <summary>
        /// Timer callback: it runs on a thread-pool thread and resends whatever camera and
        /// direction are stored at that moment.
        /// </summary>
        private void cameraEvent(Object Obj)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            dispatchCameraCommand();
        }


        public void FarendCameraMove(string callId, CameraDirection direction)
        {
            logger.Debug("FarendCameraMove({0}). {1}", direction.ToString(), LogHelper.LogLine());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("FarendCameraMove", new Object[] { callId, direction.ToString() });
        }

        public void FarendCameraStop(string callId)
        {
            logger.Debug("FarendCameraStop(). {0}", LogHelper.LogLine());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("FarendCameraStop", new Object[] { callId });
        }

        public virtual void FarendPresetSelect(string callID, string presetID)
        {
            logger.Debug("FarendPresetSelect(callId: {0} presetId: {1}). {2}", callID, presetID, LogHelper.LogLine());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("FarendPresetSelect", new Object[] { callID, presetID });
        }

        public virtual void FarendPresetStore(string callID, string presetID)
        {
            logger.Debug("FarendPresetStore(callId: {0} presetId: {1}). {2}", callID, presetID, LogHelper.LogLine());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("FarendPresetStore", new Object[] { callID, presetID });
        }

        public virtual void FarendSourceSelect(string callID, string sourceID)
        {
            // A non-numeric sourceID throws here before either command is sent. Two commands
            // follow, one for the id and one for the id plus 5, so "2" selects 2 and then 7.
            int iSourceId = Convert.ToInt32(sourceID);
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();

            logger.Debug("FarendSourceSelect(callId: {0} sourceID: {1}). {2}", callID, sourceID, LogHelper.LogLine());

            // select camera profile 1
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("FarendSourceSelect", new Object[] { callID, iSourceId });

            //select camera profile 2
            iSourceId = Convert.ToInt32(sourceID) + 5;
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("FarendSourceSelect", new Object[] { callID, iSourceId });
        }

        public void CameraPositionSet(string cameraId, string pan_qty, string tilt_qty, string zoom_qty, string focus_qty)
        {
            logger.Trace("{0} started. NotImplemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void CameraTriggerAutoFocus(string cameraId)
        {
            logger.Trace("{0} started. NotImplemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void PresetActivate(string presetId)
        {
            logger.Debug("PresetActivate({0}). {1}", presetId, LogHelper.LogLine());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("PresetActivate", new Object[] { presetId });
        }
        public void DTMFSend(String value)
        {
            // Accepted but ignored: both DTMF overloads only log.
            logger.Trace("{0} started. NotImplemented", LogHelper.LogMethod());
        }
        public void DTMFSend(int CallID, String value)
        {
            logger.Trace("{0} started. NotImplemented", LogHelper.LogMethod());
        }

        /// <summary>
        /// Reads CameraCount from the driver's local variables. A missing key, a non-string value
        /// or text that is not a number all give 1.
        /// </summary>
        public int QueryCameraCount() {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            try {
                Object o = "";
                if (!((D3CodecDriver)Parent).driverContext.LocalVariables.TryGetValue("CameraCount", out o))
                    return 1;
                return Convert.ToInt32((String)o);
            }
            catch (Exception) {
                return 1;
            }
        }
        public void WakeCodec() {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Wake and standby each send their command with an empty argument array.
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("WakeCodec", new object[0]);
        }
        public void Standby() {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("Standby", new object[0]);
        }
        public void SetDoNotDisturb(bool dnd)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void SendAvCommand(string srcId, EnumAvCommand command)
        {
            logger.Trace("{0} started. Parameters: srcId: ({1}), command: ({2})", LogHelper.LogMethod(), srcId, command);
            // The dispatcher is built from Parent.CodecInfo on first use. It is rebuilt whenever
            // CodecInfo.AvControllerInfo differs (by !=) from the cached one, so a configuration
            // change takes effect on the next command.
            if (_avController == null || _avControllerInfo != Parent.CodecInfo.AvControllerInfo)
            {
                _avControllerInfo = Parent.CodecInfo.AvControllerInfo;
                _avController = AvControl.AvControllerFactory.Create(Parent.CodecInfo);
            }
            _avController.Dispatch(srcId, command);
        }
    }
}
