/*
 * Builds a working driver for one D3 codec from a package of codec definitions. Init picks the
 * definition whose qualification pattern matches the codec, merges it with its chain of base
 * definitions, and rewrites SNMP command names to OIDs. It then registers the interface objects,
 * runs the definition's asserts into a shared Context and builds the normalizer table. For each
 * usable command channel definition it creates an I/O channel and a command channel keyed by
 * protocol, and for non-SNMP connections it also creates a feedback channel. Last, it copies
 * context values back into CodecInfo. Callers such as D3CodecCallInterface send commands through
 * commandChannel using the definition's default protocol, and Dispose closes those channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Newtonsoft.Json;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    /// <summary>
    /// Holds the state that Init fills and the channels share: the merged definition, the driver
    /// Context, the normalizer and listener tables, and the channels created per protocol.
    /// </summary>
    public class D3CodecDriver : DriverBase, ID3CodecDriver
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Public static and not readonly, so a change made anywhere affects every driver instance.
        /// </summary>
        public static int MAX_TIMEOUT_VALUE = 5000;
        public static int NETWORK_ERROR_LIMIT = 4;
        /// <summary>
        /// The package given to the constructor. The FindDefinition methods search its CodecSeries
        /// arrays, and Init passes CodecSeries[0] to PostConstruct.
        /// </summary>
        private readonly XstDriverPackage _definition = null;
        //this has to be declared here so it can be stored.
        public D3FeedbackInterfaceBase feedbackChannel = null;
        // This feedbackchannel shares io channel with command channel.

        public  ID3CommandChannel tracerouteChannel { get; set; }

        /// <summary>
        /// Init reads Model, driverQualification, Host, credentials and snmpParams from this
        /// object. TransferCodecInfo later writes the queried values back into the same object.
        /// </summary>
        private CodecInfo _codecInfo = null;
        /// <summary>
        /// Created in Init. The asserts run against it, and it holds LocalVariables such as
        /// username, password and host. Every command and feedback channel gets this same instance.
        /// </summary>
        public Context driverContext;

        //Hold Notifcation Interface
        internal D3CodecNotificationInterface notifInterface = null;

        #region Polling & Listening Interface Name - Action Name
        /// <summary>
        /// Each key maps to an identical action name. Init fills the table and hands it to
        /// driverContext.
        /// </summary>
        public Dictionary<string, string> listenerTable;
        #endregion


        /// <summary>
        /// Keyed by normalizer id and rebuilt by each call to BuildNormalizerTable. When ids
        /// repeat, the first definition wins.
        /// </summary>
        public Dictionary<string, ID3Normalizer> normalizerTable = null;


        /// <summary>
        /// This method is used to configure polling time interval.
        /// </summary>
        internal int DataMonitorInterval = 1000;

        /// <summary>
        /// Reassigned for every command channel Init creates, so after Init it holds the factory of
        /// the last channel processed.
        /// </summary>
        public D3IOFactory ioFactory;

        /// <summary>
        /// One entry per command channel definition that passes the SNMP filter in Init. A later
        /// definition with the same protocol replaces the earlier entry.
        /// </summary>
        public Dictionary<XstCommandChannelProtocol, ID3CommandChannel> commandChannel { get; set; }
        
        /// <summary>
        /// First holds the definition matched by qualifier. Init then replaces it with the merged
        /// definition, and Dispose sets it to null.
        /// </summary>
        private XstCodec _codecDef;

        /// <summary>
        /// public properties
        /// </summary>
        public IXstCodec DriverDefinition
        {
            // Returns null until Init has set _codecDef, and again after Dispose.
            get { return _codecDef; }
        }

        public string DriverId
        {
            // Throws NullReferenceException before Init sets _codecDef or after Dispose clears it.
            get { return _codecDef.id; }
        }

        /// <summary>
        /// This method would make a new Codec Driver provide the Codec defition files and information parsed from the URL
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="codecInfo"></param>
        public D3CodecDriver(XstDriverPackage definition, CodecInfo codecInfo)
            : base(codecInfo)
        {
           
            // Creates only the empty channel dictionary; nothing is loaded or connected until Init
            // runs.
            logger.Trace("Codec driver starting...");
           
            this._definition = definition;
            _codecInfo = codecInfo;
            // Created here rather than in Init so that Dispose can read commandChannel.Count even
            // if Init failed early.
            commandChannel = new Dictionary<XstCommandChannelProtocol, ID3CommandChannel>();
        }

        #region IDriver interface 
        /// <summary>
        /// This method is used to get all information from XML file and processing it
        /// This method need to have try-catch to work efficently
        /// 
        /// </summary>

        protected override void Init()
        {

            logger.Trace("{0} started.", LogHelper.LogMethod("Init"));

            // Any failure in validation, merging or OID rewriting is logged again here and
            // rethrown, so Init stops before any interface or channel exists.
            try
            {
                #region Error Check
                /// check if codec model is empty
                if (String.IsNullOrEmpty(_codecInfo.Model))
                {
                    // The model is checked before anything else. The inner exception carries a
                    // short tag describing the failure.
                    throw new Exception(String.Format("Unable to determine codec model for {0}", _codecInfo.Name), new Exception("Undetermined model"));
                }

                /// Retrieve driver info from driver file

                this._codecDef = FindDefinitionWithQualifier(_codecInfo.driverQualification);
                // Null here covers both an empty driverQualification and a qualifier that matches
                // no definition's pattern.
                if ((this._codecDef == null))
                {
                    throw new Exception(String.Format("Unsupported codec qualifier: {0}, {1}, {2}", @_codecInfo.Name, @_codecInfo.Model, @_codecInfo.FirmwareVersion), new Exception("Unsupported"));
                }
                #endregion
                #region Load Driver / Merge Driver definition files
              
                logger.Debug("Using driver: {0}. {1}", this._codecDef.id, LogHelper.LogLine(60));
                //Start to search from bottom to the top
                List<string> driversToBeLoadedList = new List<string>();
                // Walks from the matched definition up its baseId chain. For example, if C has
                // baseId B and B has baseId A, the list becomes [C, B, A]. An unknown baseId makes
                // FindDefinitionWithId return null, and the next driver.id then throws, which the
                // outer catch logs and rethrows.
                XstCodec driver = this._codecDef;
                driversToBeLoadedList.Add(driver.id);
                while (!String.IsNullOrEmpty(driver.baseId))
                {
                    driver = FindDefinitionWithId(driver.baseId);
                    driversToBeLoadedList.Add(driver.id);
                }
                
                // Reverses the list so merging starts at the root, for example [A, B, C], letting
                // more specific definitions merge over their bases.
                driversToBeLoadedList.Reverse();
                //Merge the driver definition and prepare a merged driver for driver
                XstCodec definitiveDriver = null;
                foreach (string drvId in driversToBeLoadedList)
                {
                    if (definitiveDriver == null)
                    {
                        // The root of the chain is taken through Clone, and every later definition
                        // is merged onto that result.
                        definitiveDriver = this.FindDefinitionWithId(drvId).Clone();
                    }
                    else
                    {
                        XstCodec drv = this.FindDefinitionWithId(drvId);
                        definitiveDriver = definitiveDriver.MergeDriver(drv);
                        // Gives the merged result the id of the definition just merged in. After
                        // the loop it therefore carries the most specific id (C in the example),
                        // which DriverId and the OID lookup below use.
                        definitiveDriver.id = drv.id;
                    }
                }
                this._codecDef = definitiveDriver;
                // Always passes the first codec series, whichever series held the matched
                // definition.
                this._codecDef.PostConstruct(_definition.CodecSeries[0]);
                #endregion
                #region Change SNMP command name to OID representation
                try
                {
                    // Only the first command channel whose protocol is snmp is rewritten.
                    XstCommandChannel commandChannel = _codecDef.CommandChannel.FirstOrDefault(cch => cch.protocol == XstCommandChannelProtocol.snmp);

                    if (commandChannel != null)
                    {
                        //Pick OIDS for specific codec
                        Oids oidsForCodec = DriverBase.allCodecsOidsList.FirstOrDefault(o => o.codecId == _codecDef.id);
                        // The OID list is chosen by the merged id. Without a matching list, or
                        // without command items, names stay unchanged.
                        if (oidsForCodec != null && commandChannel.Items != null)
                        {
                            //Replace command names to OID representation from Codec definition files
                            foreach (var command in commandChannel.Items)
                            {
                                if (command.Message != null)
                                {
                                    foreach (var message in command.Message)
                                    {
                                        // Each message whose send text equals an OID entry's name
                                        // is changed to that entry's oid string; names without an
                                        // entry stay as they are. SingleOrDefault throws if two
                                        // entries share a name, and the rethrow below ends Init.
                                        Oid oidRepresentation = oidsForCodec.oid.SingleOrDefault(o => o.name == message.send);
                                        if (oidRepresentation != null)
                                        {
                                            message.send = oidRepresentation.oid;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Exception occured during changing command name to OID representation");
                    throw; 
                }
                #endregion

            }
            catch (Exception e)
            {
                logger.Error(e, "Error creating driver");
                throw e;
            }
            #region Get Driver interface and, both Command Interface and Feedback Channel

            // Interfaces are registered only after the definition is validated and merged. The
            // methods of D3CodecCallInterface cast Parent to D3CodecDriver and index
            // commandChannel by the default connection protocol, so they need Parent set to this
            // driver and a channel created for that protocol.
            var callInterface = new D3CodecCallInterface();
            AddInterface<ICodecCallInterface>(callInterface);//[ICodecCallInterface]

            var directoryInterface = new D3CodecDirectoryInterface();
            AddInterface<ICodecDirectoryInterface>(directoryInterface);//[ICodecDirectoryInterface]

            var controlInterface = new D3CodecControlInterface();
            AddInterface<ICodecControlInterface>(controlInterface);//[ICodecControlInterface]

            var configInterface = new D3CodecConfigInterface();
            AddInterface<ICodecConfigInterface>(configInterface);//[ICodecConfigInterface]

            var keyControlInterface = new D3CodecKeyControlInterface();
            AddInterface<ICodecKeyControlInterface>(keyControlInterface);//[ICodecKeyControlInterface]

            var presetInterface = new D3CodecPresetInterface();
            AddInterface<ICodecPresetInterface>(presetInterface);//[ICodecPresetInterface]

            var notificationInterface = new D3CodecCallLogInterface();
            AddInterface<ICodecCallLogInterface>(notificationInterface);

            var monitorInterface = new D3MonitorInterface();
            this.AddInterface<ICodecDataMonitorInterface>(monitorInterface);

            // Kept in a field as well as registered, because each feedback channel created below
            // is given it as its Notification target.
            notifInterface = new D3CodecNotificationInterface();
            this.AddInterface<ICodecNotificationInterface>(notifInterface);//[ICodecNotificationInterface]

            var snmpInterface = new D3CodecSnmpInterface();
            this.AddInterface<ICodecSnmpDataInterface>(snmpInterface);//[ICodecSnmpDataInterface]

            var tracerouteInterface = new D3CodecTraceroute();
            AddInterface<ICodecTraceroute>(tracerouteInterface);
            #endregion

            #region Process drvContxt's variable and Listener - Action Assocication
            var endpointDetailsInterface = new CodecEndpointDetailsInterfaceImpl();
            this.AddInterface<ICodecDetailsInterface>(endpointDetailsInterface);
            // Static listener-action definition
            listenerTable = new Dictionary<string, string>();
            // Each listener name is mapped to an action of the same name.
            listenerTable["CallStatusListener"] = "CallStatusListener";
            listenerTable["CallParticipantListener"] = "CallParticipantListener";
            listenerTable["ParticipantNumberListener"] = "ParticipantNumberListener";
            listenerTable["MicMuteListener"] = "MicMuteListener";
            listenerTable["EndpointSignInStateListener"] = "EndpointSignInStateListener";
            //Notifs and Polls for Move 011
            listenerTable["SelfviewListener"] = "SelfviewListener";
            listenerTable["PresentationChangeListener"] = "PresentationChangeListener";
            listenerTable["VolumeChangeListener"] = "VolumeChangeListener";
            listenerTable["VideoInfoListener"] = "VideoInfoListener";
            // Merged driver context
            this.driverContext = new Context();
            this.driverContext.ctxDescription = "Driver Context";
            // Asserts run in definition order against driverContext. The later reads of EndOfData,
            // UseFeedbackPolling, PingCommand, ForceFeedbackCommand and ContinuousCameraMovement
            // all look in this context after these have run.
            if (_codecDef.Assert != null)
            {
                foreach (var a in _codecDef.Assert)
                {
                    a.Execute(this.driverContext);
                }
            }
            if (_codecDef.Capability != null)
            {
                foreach (string cap in _codecDef.Capability)
                {
                    // Capability names are parsed case-insensitively. An unknown name throws
                    // ArgumentException outside any try block here, so Init fails before any
                    // channel is created.
                    this.Capabilities.Add((Capability)Enum.Parse(typeof(Capability), cap, true));
                }
            }
            #endregion

            #region Process normalizer Table and Create Channel based on Protocols

            //Process Normalizer in Codecdefinition
            BuildNormalizerTable(_codecDef);

            // Construct context for drivers
            driverContext.normalizerTable = (Dictionary<string,ID3Normalizer>)normalizerTable;
            // Both casts are to the fields' own declared types; the same dictionaries are shared,
            // not copied.
            driverContext.listenerTable = (Dictionary<string, string>)listenerTable;
           
            //Process Driver Context error checker and store end of data

            
                try
                {
                    // Gathers the value of every context variable whose key contains "EndOfData".
                    // The same list goes to every command and feedback channel. A value that is
                    // not a string throws InvalidCastException, which reaches the cleanup catch
                    // below.
                    List<String> eodList = new List<String>();
                    foreach (string k in driverContext.LocalVariables.Keys)
                    {
                        if (k.Contains("EndOfData"))
                        {
                            object eod;
                            driverContext.LocalVariables.TryGetValue(k, out eod);
                            eodList.Add((String)eod);
                        }
                    }

                    // Credentials and host are written after the EndOfData scan and before any
                    // channel exists, so every channel sees them in the shared context.
                    driverContext.LocalVariables["username"] = _codecInfo.UserName;
                    driverContext.LocalVariables["password"] = _codecInfo.Password;
                    driverContext.LocalVariables["host"] = _codecInfo.Host;

                    // Process Codec Definition XML
                    foreach (XstCommandChannel x in this._codecDef.CommandChannel)
                    {
                        // A channel whose connection uses SNMP is set up only when SNMP is enabled
                        // in the codec info. Every other connection is always processed.
                        if (x.Connection.protocol != XstConnectionProtocol.snmp || _codecInfo.snmpParams.snmpEnabled )
                        {
                            XstConnection cns = x.Connection;
                            
                            //Create I/O channel
                            ioFactory = new D3IOFactory(_codecInfo.Host, _codecInfo.UserName, _codecInfo.Password, x.Connection, _codecInfo.snmpParams);
                            D3IOChannel cmdIO = ioFactory.CreateIoChannel();

                            // Create CommandChannel using input and output
                            commandChannel[x.protocol] = new D3CommandChannel(this, driverContext, this._codecDef, _codecInfo, cmdIO, eodList, x.protocol);
                            // Init is called right after construction and before the channel is
                            // used for traceroute, feedback or TransferCodecInfo.
                            commandChannel[x.protocol].Init();


                            // When the driver has the Traceroute capability, every processed
                            // channel builds its own traceroute channel on a new I/O channel. Each
                            // one replaces the previous one, so the last channel processed wins.
                            if (HasCapability(Capability.Traceroute))
                            {
                                // Create Traceroute channel, in place of one that an earlier command channel made
                                if (tracerouteChannel != null) tracerouteChannel.Dispose();
                                var tracerouteIO = ioFactory.CreateIoChannel();
                                this.tracerouteChannel = new D3CommandChannel(this, driverContext, this._codecDef, _codecInfo, tracerouteIO, eodList, x.protocol);
                                ((D3CommandChannel)tracerouteChannel).SetContextDescription("Traceroute");
                                tracerouteChannel.Init();
                            }


                            // Process Feedback Channel
                            // Create polling Channel or Feedback Chnnel base on Driver variable
                            if (x.Connection.protocol != XstConnectionProtocol.snmp)
                            {
                                bool bUsePollingFeedback = false;

                                // Polling is used only if the asserts defined UseFeedbackPolling.
                                // Convert.ToBoolean accepts strings such as "true" or "False". A
                                // value it cannot convert is logged, and push feedback is used
                                // instead.
                                if (driverContext.LocalVariables.ContainsKey("UseFeedbackPolling"))
                                {
                                    try
                                    {
                                        bUsePollingFeedback = Convert.ToBoolean(driverContext.LocalVariables["UseFeedbackPolling"]);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(e, "Error converting UseFeedbackPolling assert value.");
                                    }
                                }
                                // A non-empty feedbackSplit makes feedback share the command
                                // channel's I/O channel. Otherwise feedback gets a separate I/O
                                // channel from the same factory.
                                D3IOChannel fbIO = !string.IsNullOrEmpty(cns.feedbackSplit) ? cmdIO : ioFactory.CreateIoChannel();
                                if (bUsePollingFeedback)
                                {
                                    // create a polling feedbackChannel on the feedback io channel.
                                    feedbackChannel = new D3PollingFeedbackChannel(driverContext, this._codecDef, _codecInfo, fbIO, eodList);
                                }
                                else
                                {
                                     // create a feedbackChannel on the feedback io channel.
                                     feedbackChannel = new D3FeedbackChannel(driverContext, this._codecDef,  _codecInfo, fbIO, eodList);
                                }
                                
                                //Create a Feedback Chnnel
                                feedbackChannel.Init();
                                // Links feedback to the notification interface registered earlier,
                                // so feedback is delivered through that interface.
                                feedbackChannel.Notification = notifInterface;

                                // Every non-SNMP command channel replaces feedbackChannel and
                                // registers it again under ICodecFeedbackInterface.
                                AddInterface<ICodecFeedbackInterface>(feedbackChannel);//[ICodecFeedbackInterface]
                            }
                            // process driver variable for overriding delegate
                            ProcessDriverVariables();

                            //Pass the codec information to generic codec from D3 codec information
                            TransferCodecInfo(_codecInfo, commandChannel[x.protocol].GetContext());
                        }
                    }
                }
                catch (Exception e)
                {
                    // On any failure while building channels, each command channel, the feedback
                    // channel and the traceroute channel created so far are disposed before the
                    // exception is rethrown.
                    foreach (ID3CommandChannel ch in commandChannel.Select(ch => ch.Value))
                    {
                        if (ch != null) ch.Dispose();
                    }

                    if (feedbackChannel != null) feedbackChannel.Dispose();
                    if (tracerouteChannel != null) tracerouteChannel.Dispose();
                    logger.Error(e, "Error creating driver.");
                    throw e;
                }
            #endregion
        }

        /// <summary>
        /// This method would build a hashtable of normalizer for updating distorted value from NL to Device dependent language.
        /// </summary>
        /// <param name="codec"></param>
        internal void BuildNormalizerTable(XstCodec codec)
        {
            // Only logs whether codec is null. A null codec still throws NullReferenceException
            // when Normalizer is read below.
            logger.Trace("{0} started. Parameters: codec: (empty - {1})", LogHelper.LogMethod("BuildNormalizerTable"), codec == null);
            //Build Normalizer Table
            normalizerTable = new Dictionary<string, ID3Normalizer>();
            if (codec.Normalizer != null)
            {
                foreach (XstNormalizer n in codec.Normalizer)
                {
                    try
                    {
                        // Repeated ids are skipped, so the first definition of an id is the one
                        // used.
                        if (!normalizerTable.ContainsKey(n.id))
                        {
                            
                            ID3Normalizer normalizer = null;
                            if (!String.IsNullOrEmpty(n.impl))
                            {
                                object max = null;

                                //Only the Double Scale normalizer impl takes a double maximum.
                                if (n.impl.Contains("ScaleDouble"))
                                {
                                    max = Convert.ToDouble(n.max);
                                }
                                else
                                {
                                    max = Convert.ToInt32(n.max);
                                }
                                // A null result leaves the id out of the table. An object that is
                                // not an ID3Normalizer throws InvalidCastException, which the
                                // catch below absorbs.
                                normalizer = (ID3Normalizer)this.InstantiateNormalizer(n.impl, max);
                            }
                            else
                            {
                                // Without an impl name, the min and max text values become an
                                // integer normalizer.
                                normalizer = new D3IntegerNormalizer(Convert.ToInt32(n.min), Convert.ToInt32(n.max));
                            }
                            
                            if (normalizer != null)
                                normalizerTable[n.id] = normalizer;
                        }
                    }
                    catch (Exception e)
                    {
                        // don't propagate, ignore bad normalizer
                        logger.Error("Error in processing normalizer {0}: {1}.", n.id, e.Message);
                        // A bad normalizer is only logged, so the remaining normalizers are still
                        // built.
                        continue;
                    }
                }
            }
        }
        internal object InstantiateNormalizer(string targetClass, object max)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("InstantiateNormalizer"));
            try
            {
                #region Reflection Method
                // Type.GetType resolves a plain type name only from the calling assembly or the
                // core library; other types need an assembly-qualified name. It returns null when
                // the type is not found.
                Type targetType = Type.GetType(targetClass);
                if (targetType == null)
                {
                    return null;
                }
                // Needs a public constructor taking one argument of max's runtime type, either int
                // or double. A missing constructor throws, which is logged, and null is returned.
                return Activator.CreateInstance(targetType, max);
                #endregion
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
                return null;
            }
        }
        internal void ProcessDriverVariables()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("ProcessDriverVariables"));
            // Runs once for each command channel Init processes, so these values are set again
            // after every new channel and feedback channel.
            if (driverContext.LocalVariables.ContainsKey("PingCommand"))
            {
                //Assign the value if gurantee the existence by initial value; an snmp channel comes before the feedback channel
                object pingCmd = feedbackChannel != null ? feedbackChannel.PingCommand : null;
                // Because the key was just checked, TryGetValue always replaces the initial value
                // with the context's value. A value that is not a string makes the casts below
                // throw.
                driverContext.LocalVariables.TryGetValue("PingCommand", out pingCmd);

                //Command channel side
                XstCommandChannelProtocol protocol = this.DriverDefinition.GetDefaultConnectionProtocol();
                // Only the channel for the default protocol gets the ping command, and only once
                // that channel exists.
                if (commandChannel.ContainsKey(protocol))
                    commandChannel[protocol].PingCommand = (string)pingCmd;

                //Feedback channel side
                if (feedbackChannel != null)
                    feedbackChannel.PingCommand = (string)pingCmd;
            }

            // Needs a feedback channel, so it has no effect while only SNMP channels have been
            // created.
            if (driverContext.LocalVariables.ContainsKey("ForceFeedbackCommand") && feedbackChannel != null)
            {
                object ffc = feedbackChannel.ForceFeedbackCommand;
                driverContext.LocalVariables.TryGetValue("ForceFeedbackCommand", out ffc);
                feedbackChannel.ForceFeedbackCommand = (string)ffc;
            }

            if (driverContext.LocalVariables.ContainsKey("ContinuousCameraMovement"))
            {
                // The cast needs the registered control interface to be the D3 implementation,
                // which Init registers.
                D3CodecControlInterface controlInterface = (D3CodecControlInterface)this.GetInterface<ICodecControlInterface>();
                string strDefautValue = "";
                object ccmVal = strDefautValue;
                driverContext.LocalVariables.TryGetValue("ContinuousCameraMovement", out ccmVal);
                // Convert.ToBoolean accepts "true" or "false" in any case. Other text throws
                // FormatException, which reaches Init's cleanup catch.
                controlInterface.bContinuousCameraMovement = Convert.ToBoolean(ccmVal);
            }
        }


        /// <summary>
        /// This method would trasnfer the information from driver context to codec informatin.
        /// </summary>
        /// <param name="codecInfo"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public CodecInfo TransferCodecInfo(CodecInfo codecInfo, Context ctx)
        {
            logger.Trace("{0} started. Parameters: codecInfo: (empty - {1}), ctx: (empty - {2})", LogHelper.LogMethod("TransferCodecInfo"), codecInfo == null, ctx == null);
            codecInfo.ProductId      = ctx.QueryVariable("ProductId");
            codecInfo.SystemId       = ctx.QueryVariable("SystemId");
            codecInfo.SerialNumber   = ctx.QueryVariable("SerialNumber");
            codecInfo.CodecType      = ctx.QueryVariable("CodecType");
            codecInfo.CodecSubType   = ctx.QueryVariable("CodecSubType");

            // For example, s = "1", h = "0" and e = "x" give RegistrationInfo "1/0/x". The SIP URI
            // is left out of this string but is still registered below.
            string s = ctx.QueryVariable("sipReg");
            string h = ctx.QueryVariable("h323Reg");
            string e = ctx.QueryVariable("e164Reg");
            string u = ctx.QueryVariable("sipUri");
            codecInfo.RegistrationInfo = string.Format("{0}/{1}/{2}", s, h, e);

            //Register the information of each protocol(blocking new endpoint)
            EndpointsManager.RegisterEndpointAddress(codecInfo.Host, new string[] {s, h, e, u});

            string mnc = ctx.QueryVariable("MaxNumCalls");
            if (!String.IsNullOrEmpty(mnc))
            {
                // For example, "4" gives 4. Non-numeric text throws FormatException, which reaches
                // Init's cleanup catch.
                codecInfo.MaxNumCalls = Convert.ToInt32(mnc);
            }
            else
            {
                // An empty MaxNumCalls defaults to one call.
                codecInfo.MaxNumCalls = 1;
            }
            string av = ctx.QueryVariable("ApiVersion");
            if (!string.IsNullOrEmpty(av))
            {
                // An empty ApiVersion leaves the existing value unchanged.
                codecInfo.ApiVersion = Convert.ToInt32(av);
            }
            return codecInfo;
        }

        #endregion
        #region Driver Qualifier and Find Driver
        /// <summary>
        /// This method would find driver based on Driver Qualifer . This is mainy used to load driver after processing Driver Qulifeir given by GetCodecInfo command
        /// 
        /// The driver that contains that qualifer would be selected
        /// </summary>
        /// <param name="qualString"></param>
        /// <returns></returns>
        internal XstCodec FindDefinitionWithQualifier(string qualString)
        {
            logger.Trace("{0} started. Parameters: qualString: (empty - {1})", LogHelper.LogMethod("FindDefinitionWithQualifier"), String.IsNullOrEmpty(qualString));
            if (String.IsNullOrEmpty(qualString))
            {
                return null;
            }
            // Searches each series in order and each codec within it in order, and returns the
            // first definition whose qualification pattern matches. Definitions with no
            // qualification are skipped, and the RegexUtil outputs are ignored.
            for (int j = 0; j < this._definition.CodecSeries.Length; j++)
            {
                for (int i = 0; i < this._definition.CodecSeries[j].Codec.Length; i++)
                {
                    XstCodec XstCodec = this._definition.CodecSeries[j].Codec[i];

                    string[] unusedOut;
                    string unusedErrMsg;
                    if (!String.IsNullOrEmpty(XstCodec.qualification) && RegexUtil.Match(qualString, XstCodec.qualification, out unusedOut, out unusedErrMsg))
                    {
                        //There is a driver qualifier attribute that matches the string
                        return XstCodec;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This method would find the driver file whose qualifier matches the given model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        internal XstCodec FindDefinitionWithModel(string model)
        {
            logger.Trace("{0} started. Parameters: model: (empty - {1})", LogHelper.LogMethod("FindDefinitionWithModel"), String.IsNullOrEmpty(model));
            if (String.IsNullOrEmpty(model))
            {
                return null;
            }
            // Uses the same search order and the same qualification patterns as
            // FindDefinitionWithQualifier, but matches them against a model string instead.
            for (int j = 0; j < this._definition.CodecSeries.Length; j++)
            {
                for (int i = 0; i < this._definition.CodecSeries[j].Codec.Length; i++)
                {
                    XstCodec XstCodec = this._definition.CodecSeries[j].Codec[i];
                    // @p1 ex: DriverSpecifier>(\d+)</
                    
                    string[] unusedOut;
                    string unusedErrMsg;
                    //There is a driver qualifier attribute that matches the string
                    if (!String.IsNullOrEmpty(XstCodec.qualification) && RegexUtil.Match(model, XstCodec.qualification, out unusedOut, out unusedErrMsg))
                    {
                        return XstCodec;
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// This method would find a driver with the given id from driver xml file (ex DriverInclude = MCU-Merge)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public XstCodec FindDefinitionWithId(string id)
        {
            logger.Trace("{0} started. Parameters: id: ({1})", LogHelper.LogMethod("FindDefinitionWithId"), id);
            if (String.IsNullOrEmpty(id))
            {
                return null;
            }
            for (int j = 0; j < this._definition.CodecSeries.Length; j++)
            {
                for (int i = 0; i < this._definition.CodecSeries[j].Codec.Length; i++)
                {
                    XstCodec XstCodec = this._definition.CodecSeries[j].Codec[i];
                    // The id must match exactly, case included, and the first match in series
                    // order is returned.
                    if (!String.IsNullOrEmpty(XstCodec.id)
                        && XstCodec.id.Equals(id))
                    {
                        return XstCodec;
                    }

                }
            }
            return null;
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// Dispose the Codec Driver 
        /// </summary>
        void IDisposable.Dispose()
        {

            // Implemented explicitly, so callers reach it only through an IDisposable reference.
            // Errors are logged rather than thrown.
            logger.Trace("{0} started.", LogHelper.LogMethod("Dispose"));
            //could be called out of the light.  made with try/catch block
            try
            {
                try
                {
                    // The count check skips closing when no channel was ever created, including
                    // after an earlier Dispose has already cleared the dictionary.
                    if (commandChannel.Count > 0)
                    {
                        CloseConnection();
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error while closing connections for driver {0}.", this._codecDef.id);
                }
                // Base cleanup runs even if closing the connections failed.
                base.Dispose();
                _codecDef = null;
            }
            catch (Exception e)
            {
                logger.Error(e, "Error while disposing driver");
            }
        }
        #endregion

        private void CloseConnection()
        {
            // Disposes each command channel before clearing the dictionary. Clearing it lets a
            // second Dispose skip this method through the Count check.
            foreach (ID3CommandChannel ch in commandChannel.Select(ch => ch.Value))
            {
                if (ch != null) ch.Dispose();
            }
            commandChannel.Clear();

            if (tracerouteChannel != null)
            {
                tracerouteChannel.Dispose();
            }
            // Set to null so a later call does not dispose the same traceroute channel twice.
            tracerouteChannel = null;
        }
    }
}
