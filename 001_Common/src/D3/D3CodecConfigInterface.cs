/*
 * Configures a D3 codec and reads its video state. It turns each call into a named command on the
 * command channel for the default connection protocol, reached by casting Parent to D3CodecDriver,
 * so Parent must hold such a driver before any call. Video information comes from one of two
 * paths. When the driver definition holds a QueryVideoInfo command for a protocol, its messages
 * are run on the device and the returned sources and displays are merged by id. Otherwise it is
 * parsed from the driver's local variables. Several registration and network methods log and throw
 * NotImplementedException, while SetLayout and QuerySwitchInfo only log.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

using Newtonsoft.Json.Linq;

using Sellano.Common;

using System;
using System.Collections.Generic;
using System.Reflection;

using System.Linq;

namespace Sellano.Codec.D3
{
    class D3CodecConfigInterface : ICodecConfigInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Must be a D3CodecDriver; every command path casts it and reads DriverDefinition and
        /// commandChannel from it.
        /// </summary>
        public ICodecDriver Parent
        {
            get;
            set;
        }

        public void SetPresentationSrc(String presentationSrc)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void SetLayout(String layoutFamily)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
        }
        public void SetSelfview(bool enable)
        {
            logger.Trace("{0} started. Parameters: enable: ({1})", LogHelper.LogMethod(), enable);
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            // Selfview is switched by choosing between two argument-less commands, SelfviewOn and
            // SelfviewOff, on the default protocol's channel.
            if (enable)
            {
                ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SelfviewOn", null);
            }
            else
            {
                ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SelfviewOff", null);
            }
        }
        public void SipReg(String uri)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void H323Reg(String id)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void E164Reg(String id)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void H323CallSetupMode(H323SetupMode mode)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void NetworkServicesSip(bool bOn)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void NetworkServicesH323(bool bOn)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void SetVideoSourceConnector(String sourceId, String connector)
        {
            logger.Trace("{0} started. Parameters: sourceId: ({1}), connector: ({2})", LogHelper.LogMethod(), sourceId, connector);
            // Only sourceId reaches the device: the connector is logged, and the command sent is
            // SetMainVideoSource, the same one SetMainVideoSource issues.
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SetMainVideoSource", new Object[] { sourceId });
        }
        public void SetVideoSourceConnector(String sourceId, String connector, String signal)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
        public void SetMainVideoSource(String sourceId)
        {
            logger.Trace("{0} started. Parameters: sourceId: ({1})", LogHelper.LogMethod(), sourceId);
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SetMainVideoSource", new Object[] { sourceId });
        }

        public void SetMainSource(IVideoSource source)
        {
            logger.Trace("{0} started. Parameters: source: (empty - {1})", LogHelper.LogMethod(), source == null);
            var videoSource = (VideoSource)source;
            // The interface argument is cast to VideoSource to read Connector and Signal. When a
            // connector is set, it is sent first through SetVideoSourceConnector, and
            // SetMainVideoSource is then called with the same SrcId whether or not a connector was
            // set.
            if (videoSource.Connector != null)
            {
                if (videoSource.Signal != null)
                    this.SetVideoSourceConnector(source.SrcId, videoSource.Connector.ConnectorString, videoSource.Signal.SignalString);
                else
                    this.SetVideoSourceConnector(source.SrcId, videoSource.Connector.ConnectorString);
            }
            this.SetMainVideoSource(source.SrcId);
        }
        public void SetPresentationSource(IVideoSource source)
        {
            logger.Trace("{0} started. Parameters: source: (empty - {1})", LogHelper.LogMethod(), source == null);
            // The source argument is only logged; SetPresentationSource is sent with no arguments.
            var protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand("SetPresentationSource", null);
        }
        
        public void QueryVideoInfo(GenericCallback<VideoInfo> callback)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            IXstCodec def = ((D3CodecDriver)Parent).DriverDefinition;
            // One VideoInfo is built and passed to the callback for each protocol listed in the
            // definition's CommandChannel entries, so a definition with two channels invokes the
            // callback twice.
            foreach (XstCommandChannelProtocol protocol in from ch in def.CommandChannel select ch.protocol)
            {
                VideoInfo videoInfo = new VideoInfo();
                videoInfo.Displays = new List<CodecDisplay>();
                videoInfo.Sources = new List<CodecSource>();
                videoInfo.VideoSources = new List<IVideoSource>();

                // A protocol with a QueryVideoInfo command is queried on the device. A protocol
                // without one falls back to parsing the driver's local variables, which does not
                // depend on the protocol.
                XstCommand cmd = def.FindCommand("QueryVideoInfo", protocol);
                if (cmd != null)
                {
                    videoInfo = this.ExecuteQueryVideoInfo(cmd);
                }
                else
                {
                    videoInfo = ParseVideoInfoVariables();
                }
                // CameraCount is fixed at 1 on both paths, however many sources were found.
                videoInfo.CameraCount = 1;
                callback.Invoke(videoInfo);
            }
        }

        // returns the json node for a codec
        public JObject QueryConfiguration(XstCommandChannelProtocol connectionProtocol){
            logger.Trace("{0} started.", LogHelper.LogMethod());
            IXstCodec def = ((D3CodecDriver)Parent).DriverDefinition;

            // The command runs by its cmd name on the channel for the given protocol, not the
            // default one. The first element of the returned array is cast to JObject, and null
            // comes back when the definition lacks the command or the result is null or empty.
            XstCommand cmd = def.FindCommand("QueryConfiguration", connectionProtocol);
            if (cmd != null)
            {
                Object xobj = ((D3CodecDriver)Parent).commandChannel[connectionProtocol].ExecCommand(cmd.cmd, null);

                Object[] ret = (Object[])xobj;
                if (ret != null && ret.Length > 0)
                {
                    return (JObject)ret.First();
                }
            }
            return null;
        }

        public string GetNetworkDuplex(XstCommandChannelProtocol connectionProtocol)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            IXstCodec def = ((D3CodecDriver)Parent).DriverDefinition;

            // Follows the same lookup-and-first-element pattern as QueryConfiguration, with the
            // first result cast to String; null means either no command or no result.
            XstCommand cmd = def.FindCommand("GetNetworkDuplex", connectionProtocol);
            if (cmd != null)
            {
                Object xobj = ((D3CodecDriver)Parent).commandChannel[connectionProtocol].ExecCommand(cmd.cmd, null);

                Object[] ret = (Object[])xobj;
                if (ret != null && ret.Length > 0)
                {
                    return (String)ret.First();
                }
            }
            return null;
        }

        private VideoInfo ExecuteQueryVideoInfo(XstCommand videoInfoCommand)
        {
            logger.Trace("{0} started. Parameters: videoInfoCommand: (empty - {1})", LogHelper.LogMethod(), videoInfoCommand == null);
            // A null command yields null rather than an empty VideoInfo. Otherwise every message
            // of the command runs on the channel that belongs to the command's own protocol.
            if (videoInfoCommand == null) { return null; }

            var protocol = videoInfoCommand.Parent.protocol;
            var videoInfo = new VideoInfo();
            videoInfo.Displays = new List<CodecDisplay>();
            videoInfo.Sources = new List<CodecSource>();

            List<Object> results = new List<Object>();
            ID3CommandChannel chnl = ((D3CodecDriver)Parent).commandChannel[protocol];

            // Each message executes against the channel context with its results concatenated in
            // message order; a null or empty result adds nothing.
            foreach (XstMessage message in videoInfoCommand.Message)
            {
                Object o = message.Execute(chnl.GetContext(), true);
                Object[] arr = (Object[])o;
                if (o != null && arr.Length > 0)
                {
                    results.AddRange(arr);
                }
            }
            foreach (Object obj in results)
            {   
                if (obj is CodecSource){
                    CodecSource source = (CodecSource)obj;
                    // A SourceID of -1 marks a source to skip. A source whose id was already seen
                    // is merged into the earlier object, so later messages can fill in fields that
                    // earlier ones left empty. For example, one message naming source 1 and
                    // another giving its signal state yield one source with both.
                    if (source.SourceID != -1)
                    {
                        var existingVideoSource = videoInfo.FindSource(source.SourceID);
                        if (existingVideoSource != null) { MergeVideoObject(existingVideoSource, source); }
                        else { videoInfo.Sources.Add((CodecSource)obj); }
                    }
                }
                else if(obj is CodecDisplay){
                    CodecDisplay display = (CodecDisplay)obj;
                    // Displays follow the same rule, keyed by output id, with -1 skipped.
                    if(display.OutputID != -1){
                        var existingVideoDisplay = videoInfo.FindDisplay(Convert.ToInt32(display.outputID));
                        if (existingVideoDisplay != null) { MergeVideoObject(existingVideoDisplay, display); }
                        else { videoInfo.Displays.Add((CodecDisplay)obj); }
                    }
                }

                // This block runs once per result object. It reads MainSource and
                // PresentationSource from the channel context's local variables and looks them up
                // among the sources gathered so far. A failure to read or convert either value is
                // logged and leaves all four fields as they were, since no assignment comes before
                // both conversions.
                try
                {
                    Context context = chnl.GetContext();
                    int mainsource = Convert.ToInt32(context.LocalVariables["MainSource"]);
                    int presentationSource = Convert.ToInt32(context.LocalVariables["PresentationSource"]);
                    videoInfo.IMainSource = new VideoSource(videoInfo.FindSource(mainsource));
                    videoInfo.IPresentationSrc = new VideoSource(videoInfo.FindSource(presentationSource));
                    videoInfo.MainSource = mainsource;
                    videoInfo.PresentationSource = presentationSource;
                }catch(Exception e){
                    logger.Error(e, "ExecuteQueryVideoInfo: error processing MainSource and PresentationSource.");
                }

            }
            // VideoSources is filled only here, after all merges, so it reflects the final
            // connectors and signals of each source.
            UpdateIVideoSource(videoInfo);
            return videoInfo;
        }

        /// <summary>
        /// Copies, by reflection, each public field of newSource onto the same-named field of
        /// existingSource, skipping null values and empty strings so a sparse update never erases
        /// data. For example, an existing SourceName "Camera" stays when the new one is "", but a
        /// new non-empty Connected replaces the old. Properties are not copied, fields absent on
        /// newSource are left alone, and a field that fails to copy is logged without stopping the
        /// rest.
        /// </summary>
        private void MergeVideoObject(object existingSource, object newSource)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            foreach (FieldInfo field in existingSource.GetType().GetFields())
            {
                var nwField = newSource.GetType().GetField(field.Name);
                if (nwField != null)
                {
                    try
                    {
                        var o = nwField.GetValue(newSource);
                        if (o != null && (nwField.FieldType != typeof(String) || (((String)o) != "")))
                        {
                            field.SetValue(existingSource, o);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "MergeVideoObject: error merging field: {0}.", field.Name);
                    }
                }
            }
        }
        /// <summary>
        /// Builds VideoInfo from the driver context's local variables. A key containing "Source" or
        /// "Display" holds semicolon-separated Name:value pieces, and the text left after removing
        /// that word is the id.
        /// </summary>
        private VideoInfo ParseVideoInfoVariables()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            Dictionary<string, Object> locals = ((D3CodecDriver)Parent).driverContext.LocalVariables;
            Object val = "";
            VideoInfo videoInfo = new VideoInfo();
            videoInfo.Displays = new List<CodecDisplay>();
            videoInfo.Sources = new List<CodecSource>();
            videoInfo.VideoSources = new List<IVideoSource>();
            
            // The try wraps the whole loop, so one bad key ends source parsing. A key such as
            // "MainSource" leaves "Main", which Convert.ToInt32 rejects; sources from keys visited
            // afterwards are lost, while those already added remain.
            try
            {
                foreach (String k in locals.Keys)
                {
                    if (k.Contains("Source"))
                    {
                        //process source
                        CodecSource source = new CodecSource();
                        // For example, "Source3" gives SourceID 3, which is also used as the
                        // camera control id.
                        source.SourceID = Convert.ToInt32(k.Replace("Source", ""));
                        source.CameraControlCameraId = source.SourceID;
                        locals.TryGetValue(k, out val);
                        // A key whose value is null is skipped entirely.
                        if (val != null)
                        {
                            // Every parsed source gets a single connector with id 1.
                            CodecSourceConnector conn = new CodecSourceConnector(); conn.ConnectorID = 1;
                            // For a value like "SourceName:Front;Connected:True", the name becomes
                            // the source name, source label and connector label, and "True"
                            // becomes connected. Pieces with no known prefix are ignored.
                            String[] str = val.ToString().Split(';');
                            foreach (String ss in str)
                            {
                                if (ss.Contains("SourceName:")){ source.SourceName = ss.Replace("SourceName:", ""); source.SourceLabel = source.SourceName; conn.ConnectorLabel = source.SourceName; }
                                else if (ss.Contains("Connected:")){ source.connected = ss.Replace("Connected:", ""); }
                                else if (ss.Contains("SignalState:")){ source.signalState = ss.Replace("SignalState:", ""); }
                                else if (ss.Contains("SignalType:")){ source.signalType = ss.Replace("SignalType:", ""); }
                            }

                            videoInfo.Sources.Add(source);
                            videoInfo.VideoSources.Add(new VideoSource(source, conn));
                            // On this path, ids 1 and 2 are taken as the main and presentation
                            // sources.
                            if (source.SourceID == 1)
                            {
                                videoInfo.IMainSource = new VideoSource(source);
                            }
                            else if (source.SourceID == 2)
                            {
                                videoInfo.IPresentationSrc = new VideoSource(source);
                            }
                        }
                    }
                }
            } catch (Exception e){
                logger.Error(e, "Error processing video info vars: invalid source specification.");
            }

            // Display keys are read in a separate pass with its own try, so a bad source key does
            // not stop display parsing.
            try
            {
                foreach (String k in locals.Keys)
                {
                    if (k.Contains("Display"))
                    {
                        locals.TryGetValue(k, out val);
                        if (val != null)
                        {
                            String[] str = val.ToString().Split(';');
                            CodecDisplay disp = new CodecDisplay();
                            foreach (String s in str)
                            {
                                // The id comes from the key, so "Display2" gives output 2. Split
                                // always returns at least one piece and the id is set for each
                                // piece, so a value with no recognised piece still yields a
                                // display with that id.
                                disp.OutputID = Convert.ToInt32(k.Replace("Display", ""));
                                if (s.Contains("OutputName:")) { disp.OutputName = s.Replace("OutputName:", ""); }
                                else if (s.Contains("MonitorRole:")) { disp.MonitorRole = s.Replace("MonitorRole:", ""); }
                                else if (s.Contains("Connected:")){ disp.Connected = s.Replace("Connected:", ""); }
                            }
                            videoInfo.Displays.Add(disp);
                        }
                    }
                }
            }catch (Exception e){
                logger.Error(e, "Error processing codec xml: invalid display specification.");
            }

            return videoInfo;
        }

        /// <summary>
        /// Flattens sources into one VideoSource per selectable combination: one per signal of a
        /// connector, one per connector without signals, and one per source without connectors. For
        /// example, a source with two connectors, the first carrying three signals and the second
        /// none, yields four entries. The new list replaces VideoSources outright.
        /// </summary>
        private static void UpdateIVideoSource(VideoInfo videoInfo)
        {
            logger.Trace("{0} started. Parameters: videoInfo: (empty - {1})", LogHelper.LogMethod(), videoInfo == null);
            var sources = new List<IVideoSource>();
            foreach (CodecSource source in videoInfo.Sources)
            {

                if (source.Connectors != null && source.Connectors.Count > 0)
                {
                    foreach (CodecSourceConnector conn in source.Connectors)
                    {
                        if (conn.Signals != null && conn.Signals.Count > 0)
                        {
                            foreach (CodecSourceConnectorSignal signal in conn.Signals)
                            {
                                sources.Add(new VideoSource(source, conn, signal));
                            }
                        }
                        else
                        {
                            sources.Add(new VideoSource(source, conn));
                        }
                    }
                }
                else
                {
                    sources.Add(new VideoSource(source));
                }
            }
            videoInfo.VideoSources = sources;
        }

        public void QuerySwitchInfo()
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
        }

        public RegistrationInfo GetRegistrationInfo()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            // Registration is not read from the device; every field is the fixed string "none".
            return new RegistrationInfo()
            {
                SIP = "none",
                H323Id = "none",
                E164Id = "none"
            };
        }

        public String GetVideoSourcesState(VideoInfo videoInfo)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void SetVideoSourcesState(VideoInfo videoInfo, String sourceStates)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }
    }
}
