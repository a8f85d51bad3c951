namespace Sellano.Codec.D3
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;
	using System.Threading;
	using System.Diagnostics;
	using System.Text.RegularExpressions;
using NLog;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
	using Sellano.Common;
	using Sellano.Common.Expression;
    

	/// <remarks/>
	[System.Xml.Serialization.XmlIncludeAttribute( typeof( XstMessageCall ) )]
	[System.CodeDom.Compiler.GeneratedCodeAttribute( "xsd", "4.6.1055.0" )]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.sellano.com/CodecDriver" )]
	[System.Xml.Serialization.XmlIncludeAttribute( typeof( XstMessageCall ) )]
	[System.ComponentModel.DesignerCategoryAttribute( "code" )]
	public class XstMessage : XstBase
	{

		private XstQualifier betweenQualifier;

		private int betweenQualifierLineCount;

		private string forceExpectField;

		private XstQualifier[] qualifierField;

		private string sendField;

		private string expectField;

		private int timeoutField;

		private bool timeoutFieldSpecified;

		private XstResponseType responseTypeField;

		private bool responseTypeFieldSpecified;

		private string matchField;

		private int delayField;

		private bool delayFieldSpecified;

		private string conditionField;

		private string implField;

		private int retryField;

		private bool retryFieldSpecified;

		private int MAX_COMMAND_ROUTER_COUNT = 300;

		private StringBuilder betweenQualifierBuffer = new StringBuilder();

		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
		// New Activity:  Called by Xint to determine if this message should be executed 
		public Boolean EvaluateCondition(Context ctx)
		{
			logger.Trace("Message. {0} started. Parameters: ctx: (empty - {1})", LogHelper.LogMethod(), ctx == null);
			return D3Condition.EvaluateCondition(ctx, conditionField);
		}

		public Object Execute(Context ctx, Boolean bHandleException = true)
		{
			lock (ctx)
			{
				logger.Trace("Message. {0} started. Parameters: ctx: (empty - {1}), bHandleException: ({2})", LogHelper.LogMethod(), ctx == null, bHandleException);
				if (!bHandleException)
				{       // if handle eXception is turned off, always call InnerExecute once and return its result
					return InnerExecute(ctx);  // no need to worry about retry
				}

				// if H E is set, retry if needed
				for (int retryCount = 0; retryCount <= this.retry; )
				{
					try
					{
						return InnerExecute(ctx);
					}
					catch (Exception e)
					{
						logger.Trace(e, "exception in InnerExecute(ctx) send={0}, exception={1}, retry={2}, retryCount={3}, stack={4}",
						 send, e.ToString(), retry, retryCount, e.StackTrace);
						if (e.Message.Contains("Read Timeout"))
						{
							retryCount++;
						}
						else 
						{
							break;
						}
					}
				}

				return null;
			}
		}

		//------------------------------------------------------------------
		// This is a private version of the execution for a message. Private 
		// to avoid calling from the outside. 
		//------------------------------------------------------------------
		private Object InnerExecute(Context ctx)
		{
			logger.Trace("Message. {0} started. Parameters: ctx: (empty - {1})", LogHelper.LogMethod(), ctx == null);
			Object retObj = null;
			var objList = new List<Object>();

			if (this.delay != 0)
			{
				Thread.Sleep(Convert.ToInt32(this.delay));
			}

			Stopwatch sw = new Stopwatch();            // Capture the time for message execution
			sw.Start();

			if (string.IsNullOrEmpty(send))
			{
				return null;
			}

			ctx.ForCommand = true;
			var strSendData = ExpressionUtil.Eval(ctx, send);
			ctx.ForCommand = false;
				

			if (!string.IsNullOrEmpty(impl))    // there are two brances here, impl is not null, or impl is null
			{
				//This means that we are trying to use custom code . Use   this.Custom or    this.CustomType
				//to find the class that is implementing the functionality and invoke the 
				//interfaces.
				// the custom message reads the evaluated send; the template is put back for the next execution
				string sendTemplate = this.send;
				try
				{
					Type customType = Type.GetType(impl);
					this.send = strSendData;
					object customObject = Activator.CreateInstance(customType, this);
					if (customObject == null)
					{
						logger.Error("Error creating custom message: {0}", impl);
						return null;
					}

					System.Reflection.MethodInfo executeMethod = customType.GetMethod("Execute");
					Object[] ParametersArray = new Object[2];
					ParametersArray[0] = ctx;
					ParametersArray[1] = true;
					Object[] realResults = (Object[])executeMethod.Invoke(customObject, ParametersArray);
					return (realResults);
				}
				catch (Exception ex)
				{
					logger.Error("Exception processing custom message: {0}", ex.Message);
					return null;
				}
				finally
				{
					this.send = sendTemplate;
				}
			}
			//Part of fix for FB5506
			else
			{
				//The device does not send a response to this message. Return null
				if (this.Qualifier == null && this.expect == "ignore")
				{
					ctx._ioChannel.ioWriteSync(strSendData);
					var resp = sw.ElapsedMilliseconds;
					logger.Trace("Message Timing: {0}, Resp: {1} ms", strSendData, resp);
					
					return null;
				}
				else if (this.Qualifier != null && this.expect == "ignore")
				{
					throw new ExpressionSyntaxException("D3 syntax error:  Qualifier spcified but  expect = \"ignore\"");
				}
				// normal processing
				var tmp_dataMarkers = ctx._ioChannel.EndOfDataMarkers.ToArray();
				string strInputData;
				int origTimeoutValue = ctx._ioChannel.TimeOutValue;

				try
				{
					if (!string.IsNullOrEmpty(this.forceExpect))
					{
						ctx._ioChannel.EndOfDataMarkers.Clear();
						ctx._ioChannel.EndOfDataMarkers.Add(this.forceExpect);
					}
					else if (!string.IsNullOrEmpty(this.expect) && this.expect != "ignore")
					{
						// Part of fix for VS-14172 and VS-17369 - Since ctx._ioChannel.EndOfDataMarkers is a list and never removes 
						// the completed commands, increasingly unwanted data keeps accumulating over time, which makes it 
						// difficult to parse if we don't remove completed commands. 
						if (!ctx._ioChannel.EndOfDataMarkers.Contains(this.expect))
						{
							ctx._ioChannel.EndOfDataMarkers.Add(this.expect);
						}
					}

					if (this.timeout != 0 && this.timeout != ctx._ioChannel.TimeOutValue && this.timeout > ctx._ioChannel.TimeOutValue)   // If we have an overriden TimeOut
					{
						ctx._ioChannel.TimeOutValue = this.timeout;
					}
					
					strInputData = (send == "NOMESSAGE") ? "some data" : ctx._ioChannel.ioWriteSync(strSendData);

					// FB 7937 - Driver encounters errors when processing traceroute
					if (strSendData.Contains("traceroute"))
					{
						strInputData = FixTracerouteRawResponse(strInputData);
					}
				}
				finally
				{
					if (this.timeout != 0) { ctx._ioChannel.TimeOutValue = origTimeoutValue; }
					if (!string.IsNullOrEmpty(this.forceExpect))
					{
						ctx._ioChannel.EndOfDataMarkers.Clear();
						ctx._ioChannel.EndOfDataMarkers.AddRange(tmp_dataMarkers);
					}
					else if (!string.IsNullOrEmpty(this.expect) && !tmp_dataMarkers.Contains(this.expect))
					{
						// Part of fix for VS-14172 and VS-17369 - Since ctx._ioChannel.EndOfDataMarkers is a list and never removes 
						// the completed commands, increasingly unwanted data keeps accumulating over time, which makes it 
						// difficult to parse if we don't remove completed commands
						ctx._ioChannel.EndOfDataMarkers.Remove(this.expect);
					}

				}

				var time = sw.ElapsedMilliseconds;
				logger.Trace("Message Timing: {0}, Resp: {1} ms", strSendData, time);
					
				if (strInputData != null)
				{
					var record = string.Empty;
					var sr = new StringReader(strInputData);

					while ((record = sr.ReadLine()) != null)
					{
						if (!string.IsNullOrEmpty(record) && Qualifier != null)
						{
							if (betweenQualifier != null) // there was an input line stating we should start gathering data
							{     // VS-19980 -- the input between block might be in a log file, so we should limt the amount of data we collect to avoid mem leak
								betweenQualifierBuffer.AppendLine(record);
								betweenQualifierLineCount++;
								if (betweenQualifier.IsBetweenEnd(record) || betweenQualifierLineCount > MAX_COMMAND_ROUTER_COUNT)
								{  
									retObj = betweenQualifier.Process(ctx, betweenQualifierBuffer.ToString());

									PackageResult(objList, retObj);

									// we have found our end block criteria. Reset our block global vars.
									betweenQualifier = null;
								}
							}
							else
							{
								foreach (var qualifier in Qualifier)
								{
									if (qualifier.IsBetweenStart(record))
									{
										// We have found the start block marker. Set the global qualifier for the block to scan 
										// through all other lines until we find the terminator. Start building up a buffer to store
										// all input over the lines between the block
										betweenQualifier = qualifier;
										betweenQualifierBuffer.Clear();
										betweenQualifierBuffer.AppendLine(record);
										betweenQualifierLineCount = 1;
										break;
									}

									// Output processing. For each response from the controller, process each qualifier. As there are qualifiers
									// that can return comlpex types, they will be deciphered by the method calls. Don't attempt to worry about it
									// here. Finally, make a list of all objects that
									// are returned from the called methods to find out what the call actually found. Hopefully, if the driver is
									// well written and the protocol determined, this should only be one or less objects.
									retObj = qualifier.Process(ctx, record);

									if (retObj != null)
									{
										PackageResult(objList, retObj);
									}
								}
							}
						}
					}
				}

				if (objList != null && objList.Count > 0 && objList.FirstOrDefault() is CEBaseDataMonitorReport)
				{
					// Method returns Channel Data for CE83 Device
					return ParseCQRDataForCE83(objList);
				}
				else if (objList != null && objList.Count > 0 && objList.FirstOrDefault() is VVXCallStatsReport)
				{
					// Method returns Call objects for VVX Device
					return ParseCallsForVVX(objList);
				}
				else if (objList != null && objList.Count > 0 && objList.FirstOrDefault() is VVXConfigurationReport)
				{
					// Method returns configuration objects for VVX Device
					return ParseConfigurationForVVX(objList);
				}
				
				return objList.ToArray();
			}
		}

		/// <summary>
		/// This method is to fix the buffer error in parsing traceroute response(without this fix, the hops might be called multiple times)
		/// Description:
		///	Raw data is X \r\n
		///  "hop1.x.y.z \r\n
		///  hop2.x.y.z \r\n
		///  hop3.x.y.z  \r\n X\r\n"	// where X is expect marker
		///  
		///  the problem is if we parse this raw data right away, as this might not be complete response, we might detect multiple hop matches even though it is the same
		///  for e.g. "hop1.x.y.z \r\n
		///  hop2.x.y.z \r\n
		///  hop" as first buffer, if we process multiple times, each time we will detect a match as we will have following expressions:
		///  1. (hop\d+.*(\.[a-zA-Z]{2,4}))
		///  2. (hop\d+.*(\.[a-zA-Z]{2,4}))0x0A (new line instead of .com)
		///  3. however ideally this should have matched only the second route correctly 
		///  Hence the fix gets the entire raw data, and breaks it into input chunks and pushes the output back to caller
		/// </summary>
		/// <param name="tracerouteRawData"></param>
		/// <returns></returns>
		string FixTracerouteRawResponse(string tracerouteRawData)
		{
			var forceExpectMarker = this.forceExpect ?? this.expect;
			string completeResponse = tracerouteRawData.Replace(forceExpectMarker + "\r\n", "").Replace("\r\n", " ");           // remove the X marker at the start and end before we start


			var output = new List<string>();
			var regexMatch = 1;
			int indexOf;
			
			do
			{
				string traceRouteRegEx = @"( {hopNumberToSearch}\s+\d)|( {hopNumberToSearch}\s+\*)|( {hopNumberToSearch}\s+(([a-zA-Z]{1})|([a-zA-Z]{1}[a-zA-Z]{1})|([a-zA-Z]{1}[0-9]{1})|([0-9]{1}[a-zA-Z]{1})|([a-zA-Z0-9][a-zA-Z0-9-_]{1,61}[a-zA-Z0-9]))\.([a-zA-Z]{2,6}|[a-zA-Z0-9-]{2,30}\.[a-zA-Z]{2,3}))";
				traceRouteRegEx = traceRouteRegEx.Replace("{hopNumberToSearch}", regexMatch++.ToString());
				var regEx = new Regex(traceRouteRegEx, RegexOptions.Compiled);
				var match = regEx.Match(completeResponse);

				indexOf = match.Success ? match.Index : -1;
				if (indexOf > 0)
				{
					var toAdd = completeResponse.Substring(0, indexOf);
					if (!string.IsNullOrEmpty(toAdd.Trim()))
						output.Add(toAdd);
					completeResponse = completeResponse.Remove(0, indexOf);     // remove what we have parsed
				}
				else if (indexOf == -1)
				{
					// hop not found, just add all the raw buffer and break - last item of raw data
					output.Add(completeResponse.Substring(0));
				}
			} while (indexOf != -1);

			return string.Join("\r\n", output.Select(hop => hop.Replace("  ", " ")).ToList()) + string.Format("\r\n{0}\r\n",forceExpectMarker);
		}

		//------------------------------------------------------------------
		// Build up a list of objects that return a type  otherwise append
		//------------------------------------------------------------------
		void PackageResult(List<Object> objList, object retObj)
		{
			logger.Trace("Message. {0} started. Parameters: objList: (empty - {1}), retObj: (empty - {2})", 
				LogHelper.LogMethod(), 
				objList == null,
				retObj == null);

			if (retObj != null)
			{
				if (retObj is List<Object>)
				{
					List<Object> o = (List<Object>)retObj;
					foreach (object ob in o)
					{
						if (!objList.Contains(ob))
							objList.Add(ob);
					}
				}
				else if (!objList.Contains(retObj))
				{
					objList.Add(retObj);
				}
			}
		}
         
		// This method will return a Call object for Polycom CE83(VC) codec
		public Object[] ParseCQRDataForCE83(List<Object> objList)
		{
			var baseData = objList.FirstOrDefault() as CEBaseDataMonitorReport;
			var call = new Call();
			call.RxAudio = new Channel();
			call.RxPresentation = new Channel();
			call.RxVideo = new Channel();
			call.TxAudio = new Channel();
			call.TxPresentation = new Channel();
			call.TxVideo = new Channel();

			var header = new Regex(@"MediaChannels Call (\w+)", RegexOptions.IgnoreCase);
			var headerMatch = header.Match(baseData.data);
			if (headerMatch.Success)
			{
				call.id = headerMatch.Groups[1].Value;
			}
			var dataObjects = objList.Cast<CEBaseDataMonitorReport>();
			var regExDictionary = new Dictionary<int,Dictionary<string,string>>();
			foreach (var centerCodecReport in dataObjects)
			{
				var regEx = new Regex(@"MediaChannels Call \d+ Channel (\d+) (\w.+): (\w+)", RegexOptions.IgnoreCase);
				var match = regEx.Match(centerCodecReport.data);
				if(!regExDictionary.ContainsKey(centerCodecReport.id))
				{
					regExDictionary.Add(centerCodecReport.id, new Dictionary<string, string>());
				}
				var channelData = regExDictionary[centerCodecReport.id];
				channelData.Add(match.Groups[2].Value, match.Groups[3].Value);
			}
            
			for (int i=0; i < regExDictionary.Count; i++)
			{
				var item = regExDictionary.Values.ElementAt(i);
				switch (i)
				{
					case 0:
							call.RxAudio.Codec = item.SafeGetValueOrDefault("Audio Protocol");
							call.RxAudio.BitRate =  Convert.ToInt32(item.SafeGetValueOrDefault("Netstat ChannelRate","-1"));
							call.RxAudio.Jitter = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat Jitter","-1"));
							call.RxAudio.PacketsLost = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalLost","-1"));
							call.RxAudio.PacketsSent = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalReceived","-1"));
						break;
						case 1:
							call.TxAudio.Codec = item.SafeGetValueOrDefault("Audio Protocol");
							call.TxAudio.BitRate = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat ChannelRate","-1"));
							call.TxAudio.Jitter = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat Jitter","-1"));
							call.TxAudio.PacketsLost = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalLost","-1"));
							call.TxAudio.PacketsSent = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalReceived","-1"));
						break;
					case 2:
							call.RxVideo.ResolutionX = item.SafeGetValueOrDefault("Video ResolutionX");
							call.RxVideo.ResolutionY = item.SafeGetValueOrDefault("Video ResolutionY");
							call.RxVideo.FrameRate = item.SafeGetValueOrDefault("Video FrameRate");
							call.RxVideo.Codec = item.SafeGetValueOrDefault("Video Protocol");
							call.RxVideo.BitRate = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat ChannelRate","-1")); 
							call.RxVideo.Jitter = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat Jitter","-1"));
							call.RxVideo.PacketsLost = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalLost","-1"));
							call.RxVideo.PacketsSent = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalReceived","-1"));
						break;
						case 3:
							call.TxVideo.ResolutionX = item.SafeGetValueOrDefault("Video ResolutionX");
							call.TxVideo.ResolutionY = item.SafeGetValueOrDefault("Video ResolutionY");
							call.TxVideo.FrameRate = item.SafeGetValueOrDefault("Video FrameRate");
							call.TxVideo.Codec = item.SafeGetValueOrDefault("Video Protocol");
							call.TxVideo.BitRate = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat ChannelRate","-1")); 
							call.TxVideo.Jitter = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat Jitter","-1"));
							call.TxVideo.PacketsLost = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalLost","-1"));
							call.TxVideo.PacketsSent = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalReceived","-1"));
						break;
						case 4:
							call.RxPresentation.ResolutionX = item.SafeGetValueOrDefault("Video ResolutionX");
							call.RxPresentation.ResolutionY = item.SafeGetValueOrDefault("Video ResolutionY");
							call.RxPresentation.FrameRate = item.SafeGetValueOrDefault("Video FrameRate");
							call.RxPresentation.Codec = item.SafeGetValueOrDefault("Video Protocol");
							call.RxPresentation.BitRate = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat ChannelRate","-1")); 
							call.RxPresentation.Jitter = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat Jitter","-1"));
							call.RxPresentation.PacketsLost = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalLost","-1"));
							call.RxPresentation.PacketsSent = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalReceived","-1"));
						break;
						case 5:
							call.TxPresentation.ResolutionX = item.SafeGetValueOrDefault("Video ResolutionX");
							call.TxPresentation.ResolutionY = item.SafeGetValueOrDefault("Video ResolutionY");
							call.TxPresentation.FrameRate = item.SafeGetValueOrDefault("Video FrameRate");
							call.TxPresentation.Codec = item.SafeGetValueOrDefault("Video Protocol");
							call.TxPresentation.BitRate = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat ChannelRate","-1")); 
							call.TxPresentation.Jitter = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat Jitter","-1"));
							call.TxPresentation.PacketsLost = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalLost","-1"));
							call.TxPresentation.PacketsSent = Convert.ToInt32(item.SafeGetValueOrDefault("Netstat LastIntervalReceived","-1"));
						break;
				}
			}
			objList.Clear();
			objList.Add(call);
			return objList.ToArray();
		}


        // This method will return a CallStats objects for Polycom VVX device
        public Object[] ParseCallsForVVX(List<Object> objList)
		{
			var baseData = objList.FirstOrDefault().ToString();
            const string pattern = @"{data: {RemotePartyNumber: (.*), CallHandle: (.*), Type: (.*), RemotePartyName: (.*), Protocol: (.*), LineId: (.*), CallState: (.*), DurationInSeconds: (.*)}, Status: (.*)}";
            string[] matches;
			string version;
            if (!RegexUtil.Match(baseData, pattern, out matches, out version) || (matches.Count() != 9))
                return null;
            var callStatEntry = new CallStatsEntry();
            callStatEntry.RemoteNumberStr = matches[0];
            callStatEntry.DisplayName = matches[1];
            callStatEntry.callParticipants.Add(new CallParticipant() { DisplayName = matches[3] });
            callStatEntry.CallSetupProtocol = matches[4];
            callStatEntry.CallID = Convert.ToInt32(matches[5]);
            callStatEntry.Status = matches[6].Equals("Connected", StringComparison.OrdinalIgnoreCase) ? eCallStatus.eCallConnected : eCallStatus.eCallProceeding;
            callStatEntry.Duration = matches[7];
			callStatEntry.StartTime = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(Convert.ToInt32(matches[7])));
			return new[] { callStatEntry };
		}

        // This method will return a JObject object for Polycom VVX device
        public Object[] ParseConfigurationForVVX(List<Object> objList)
		{
            var baseData = objList.FirstOrDefault().ToString();
            string pattern = @"{data: {ModelNumber: (.*), DeviceType: (.*), FirmwareRelease: (.*), DeviceVendor: (.*), UpTimeSinceLastReboot: (.*), IPV4Address: (.*), MACAddress: (.*), IPV6Address: (.*), AttachedHardware: (.*)}, Status: (.*)}";
            string[] matches;
            string version;
            if (!RegexUtil.Match(baseData, pattern, out matches, out version))
                return null;

            JObject retObj = new JObject();
            JObject val = new JObject();
            val["deviceId"] = matches[6];
            val["model"] = matches[0];    
            retObj["dp"] = val;
			return new[] { retObj };
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string forceExpect
		{
			get
			{
				return this.forceExpectField;
			}
			set
			{
				this.forceExpectField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute( "Qualifier" )]
		public XstQualifier[] Qualifier
		{
			get
			{
				return this.qualifierField;
			}
			set
			{
				this.qualifierField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string send
		{
			get
			{
				return this.sendField;
			}
			set
			{
				this.sendField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string expect
		{
			get
			{
				return this.expectField;
			}
			set
			{
				this.expectField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int timeout
		{
			get
			{
				return this.timeoutField;
			}
			set
			{
				this.timeoutField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool timeoutSpecified
		{
			get
			{
				return this.timeoutFieldSpecified;
			}
			set
			{
				this.timeoutFieldSpecified = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public XstResponseType responseType
		{
			get
			{
				return this.responseTypeField;
			}
			set
			{
				this.responseTypeField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool responseTypeSpecified
		{
			get
			{
				return this.responseTypeFieldSpecified;
			}
			set
			{
				this.responseTypeFieldSpecified = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string match
		{
			get
			{
				return this.matchField;
			}
			set
			{
				this.matchField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int delay
		{
			get
			{
				return this.delayField;
			}
			set
			{
				this.delayField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool delaySpecified
		{
			get
			{
				return this.delayFieldSpecified;
			}
			set
			{
				this.delayFieldSpecified = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string condition
		{
			get
			{
				return this.conditionField;
			}
			set
			{
				this.conditionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string impl
		{
			get
			{
				return this.implField;
			}
			set
			{
				this.implField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int retry
		{
			get
			{
				return this.retryField;
			}
			set
			{
				this.retryField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool retrySpecified
		{
			get
			{
				return this.retryFieldSpecified;
			}
			set
			{
				this.retryFieldSpecified = value;
			}
		}
	}
}
