/*
 * Parses an XML driver package once and builds codec drivers and probes from it. The constructor
 * deserializes the package and runs its PostConstruct, so every driver and probe made here shares
 * that prepared instance. LoadDriver and LoadAndInitDriver create a D3CodecDriver for a given
 * endpoint; TryProbing runs the first series' probing messages over a short-lived channel to fill
 * in model, firmware and qualification; FindDriver looks up a codec definition by series id and
 * codec id.
 */
using System;
using System.Diagnostics;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    internal class D3DriverFactory 
    {
        private readonly XstDriverPackage _package;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        
        public D3DriverFactory(string xmlDriver) 
        {   
            logger.Trace("D3DriverFactory starting... Parameters: xmlDriver: ({0})", xmlDriver);
            // PostConstruct must run before the package is used, which is why it runs here rather
            // than in any later call.
            _package = XstDriverPackage.FromXml(xmlDriver);
            _package.PostConstruct();
        }

        /// <summary>
        /// The id of the package's codec series
        /// </summary>
        internal string SeriesId
        {
            // Reads only the first codec series; throws if the package defines none.
            get { return _package.CodecSeries[0].id; }
        }

        /// <summary>
        /// codecInfo must be non-null: the debug log line dereferences it after the driver is
        /// built. Unlike LoadAndInitDriver, the returned driver has no connection opened yet.
        /// </summary>
        public D3CodecDriver LoadDriver(CodecInfo codecInfo) 
        {
            logger.Trace("{0} started. Parameters: "
                                     + "codecInfo: (empty - {1})",
                                     LogHelper.LogMethod(),
                                     codecInfo == null);

            D3CodecDriver driver = new D3CodecDriver(_package, codecInfo);
            driverContext = new Context();
            logger.Debug("Creating driver for {0} {1}:{2} ({3})... {4}", codecInfo.Name, codecInfo.Host, codecInfo.Port, codecInfo.Protocol, LogHelper.LogLine());
            return driver;
        }

        public ICodecDriver LoadAndInitDriver(CodecInfo codecInfo) 
        {
            logger.Trace("{0} started. Parameters: "
                                     + "codecInfo: (empty - {1})",
                                     LogHelper.LogMethod(),
                                     codecInfo == null);

            D3CodecDriver driver = new D3CodecDriver(_package, codecInfo);
            driverContext = new Context();
            logger.Debug("Creating driver for {0} {1}:{2} ({3})... {4}", codecInfo.Name, codecInfo.Host, codecInfo.Port, codecInfo.Protocol, LogHelper.LogLine());
            // The connection is opened before returning, so callers get a ready driver.
            driver.InitializeConnection();
            return driver;
        }

        /// <summary>
        /// Fills Model, FirmwareVersion and driverQualification on the passed object and returns
        /// that same object. It throws EndpointModelUndetermined unless both Qualification and
        /// Model come back non-empty. The one exception is SNMP with SNMP disabled, which returns
        /// the object unchanged without probing.
        /// </summary>
        public CodecInfo TryProbing(CodecInfo codecInfo)
        {
            var ret = false;
            logger.Info("Probing {0} {1}:{2} ({3})...", _package.CodecSeries[0].id, codecInfo.Host, codecInfo.Port, codecInfo.Protocol);

            if (codecInfo.Protocol == Protocol.SNMP && !codecInfo.snmpParams.snmpEnabled)
            {
                logger.Debug("SNMP disabled - will not probe device via SNMP...");
                return codecInfo;
            }

            XstCodec driver = _package.CodecSeries[0].Codec[0];
            XstProbing probing = _package.CodecSeries[0].Probing;
            // The channel type comes from the probe's Try.Comm setting, combined with the
            // endpoint's host, credentials and SNMP parameters.
            D3IOFactory ioFactory = new D3IOFactory(codecInfo.Host, codecInfo.UserName, codecInfo.Password, probing.Try.Comm, codecInfo.snmpParams);
            Context ctx = null;

            try
            {
                //indicate this is not a normal channel
                Context probingContext = new Context();
                // The credentials are stored as local variables so that probe message expressions
                // can refer to them.
                ctx = probingContext.CreateChild(probingContext.Args);
                ctx._ioChannel = ioFactory.CreateIoChannel();
                ctx._ioChannel.InitChannel("Probe");
                ctx._ioChannel.ChannelId = codecInfo.EndpointId;
                ctx._ioChannel.ChannelDescription = "Probe Channel";
                ctx.LocalVariables["username"] = codecInfo.UserName;
                ctx.LocalVariables["password"] = codecInfo.Password;

                //call the same command above to probe the client info
                if (probing.Try.Message != null)
                {
                    foreach (var msg in probing.Try.Message)
                    {
                        var cmd = msg;
                        // Messages run in order, and only when their condition holds. An error
                        // flag left on the context stops probing with an exception, but the
                        // finally block still releases the channel.
                        if (cmd.EvaluateCondition(ctx))
                        {
                            cmd.Execute(ctx, true);
                            if (ctx.bError)
                            {
                                throw new Exception(string.Format("D3 Probing error: code {0}, {1}", ctx.errorCode, ctx.errorDescription));
                            }
                        }
                    }
                }

                // These values exist only if the probe messages set the matching variables.
                codecInfo.Model = ctx.QueryVariable("Model");
                codecInfo.FirmwareVersion = ctx.QueryVariable("FirmwareVersion");
                codecInfo.driverQualification = ctx.QueryVariable("Qualification");

                // ret becomes true only when both values are present. Example: a Qualification of
                // "x" with an empty Model logs a warning, leaves ret false, and the method throws
                // after cleanup.
                if (string.IsNullOrEmpty(codecInfo.driverQualification))
                {
                    logger.Error("No driver qualification variable specified.");
                }
                else
                {
                    if (string.IsNullOrEmpty(codecInfo.Model))
                    {
                        logger.Warn("WARNING: unable to determine codec model for {0} {1}", codecInfo.Name, codecInfo.Host);
                    }
                    else
                    {
                        ret = true;
                        logger.Info("Probing succeeded for {0} ({1})", codecInfo.Model, codecInfo.Host);
                    }
                }

                //tear down
                foreach (var cmdChannel in driver.CommandChannel)
                {
                    // Teardown messages from every command channel of the first codec run on the
                    // probe context. They are skipped if an earlier step threw.
                    if (cmdChannel.TearDown == null)
                        continue;
                    foreach (XstMessage msg in cmdChannel.TearDown)
                    {
                        msg.Execute(ctx, true);
                    }
                }
            }
            finally
            {
                // Runs whether or not probing failed, so the factory is disposed and the channel
                // closed in both cases.
                if (ioFactory != null)
                {
                    ioFactory.Dispose();
                }
                if(ctx != null && ctx._ioChannel != null)
                {
                    ctx._ioChannel.ioClose();
                }
            }

            // The failure is raised only after cleanup has closed the probe channel.
            if (!ret)
            {
                throw new Sellano.Common.Expression.EndpointModelUndetermined("Unable to determine endpoint model " + codecInfo.EndpointId);
            }
            return codecInfo;
        }

        /// <summary>
        /// Searches every series whose id matches, returns the first codec with the given id, and
        /// returns null when nothing matches.
        /// </summary>
        public XstCodec FindDriver(string packageId, string driverId) 
        {
            logger.Trace("{0} started. Parameters: "
                                     + "packageId: (empty - {1})",
                                     LogHelper.LogMethod(),
                                     packageId, driverId);
            foreach (var pack in _package.CodecSeries) 
            {
                if (pack.id == packageId) 
                {
                    for (var i = 0; i < pack.Codec.Length; i++) 
                    {
						if (pack.Codec [i].id == driverId) 
                        {	
							return pack.Codec[i];
						}
					}
				}
			}            
			return null;
		}

        private Context driverContext;
    }
}
