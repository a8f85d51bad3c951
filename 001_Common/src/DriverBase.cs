using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using Sellano.Codec.D3;
using Sellano.Common;

namespace Sellano.Codec
{
	/// <summary>
	/// DriverBase includes common functionality which can be reused by all special driver implementations
	/// </summary>
	public abstract class DriverBase : ICodecDriver, IDisposable
	{
		#region Initialization

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private readonly CodecInfo _codecInfo;
		protected ICodecRawInterface _rawInterface;
		protected ICodecBasicInterface _basicInterface;

		/// <summary>
		/// Global oid dictionary list where it loads all the supported codec configurations from a static xml
		/// </summary>
		protected static List<Oids> allCodecsOidsList;

		/// <summary>
		/// Constructor for driver base
		/// </summary>
		/// <param name="codecInfo">Codec info</param>
		protected DriverBase(CodecInfo codecInfo)
		{
			_codecInfo = codecInfo;
		}

		/// <summary>
		/// Static constructor for the DriverBase - invoked only on the first instance of the codec which is instantiated
		/// </summary>
		static DriverBase()
		{
			allCodecsOidsList = new List<Oids>();
			// Runs once per process and is shared by every driver instance. An exception here
			// makes DriverBase unusable for the rest of the process.
			allCodecsOidsList = ConstructOidsForCodecs(); // Call this once as it will be common for all the codec connections
		}

		/// <summary>
		/// Initializes the connection with the given endpoint
		/// </summary>
		public void InitializeConnection()
		{
			Init();
			AddBasicInterface();
		}

		/// <summary>
		/// Initializes the connection to the codec
		/// </summary>
		/// <param name="host"></param>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="protocol"></param>
		public virtual void InitializeConnection(string host, string username, string password, Protocol protocol)
		{
			_codecInfo.Host = host;
			_codecInfo.UserName = username;
			_codecInfo.Password = password;
			_codecInfo.Protocol = protocol;
			Init();
			// AddInterface overwrites by type, so repeated connection calls keep one basic
			// interface.
			AddBasicInterface();
		}

		protected abstract void Init();

		/// <summary>
		/// Lists of capabilities assigned to this endpoint
		/// </summary>
		protected readonly List<Capability> Capabilities = new List<Capability>();

		/// <summary>
		/// A key value map which maintains the interface type and its implementation instance 
		/// </summary>
		protected Dictionary<Type, ICodecInterface> InterfaceMap = new Dictionary<Type, ICodecInterface>();

		/// <summary>
		/// Initializes and adds the basic codec interface.
		/// </summary>
		public void AddBasicInterface()
		{
			var impl = new CodecBasicInterfaceImpl(this);
			AddInterface<ICodecBasicInterface>(impl);
		}

		/// <summary>
		/// Removes the basic codec interface.
		/// </summary>
		public void RemoveBasicInterface()
		{
			var impl = GetInterface<ICodecBasicInterface>();
			if (impl != null)
			{
				RemoveInterface(impl);
			}
		}

		/// <summary>
		/// Helper to check capabilities
		/// </summary>
		/// <param name="capability"></param>
		/// <returns></returns>
		public bool HasCapability(Capability capability)
		{
			return Capabilities.Contains(capability);
		}

		/// <summary>
		/// Adds a codec interface to the endpoint
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="implementation"></param>
		public void AddInterface<T>(T implementation) where T : ICodecInterface
		{
			// Keyed by the compile-time T, so a second registration for the same T replaces the
			// first.
			InterfaceMap[typeof (T)] = implementation;
			
			if (typeof(T) == typeof(ICodecRawInterface)) _rawInterface = (ICodecRawInterface) (object)implementation;
			if (typeof(T) == typeof(ICodecBasicInterface)) _basicInterface = (ICodecBasicInterface) (object)implementation;

			// Parent is set even when the implementation replaces an earlier one.
			implementation.Parent = this;
		}

		/// <summary>
		/// Removes the codec interface
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="implementation"></param>
		public void RemoveInterface<T>(T implementation) where T : ICodecInterface
		{
			// Removal is keyed by the compile-time T. Passing a variable of a concrete type
			// removes nothing registered under its interface.
			if (InterfaceMap.ContainsKey(typeof (T)) && InterfaceMap[typeof (T)] != null)
			{
				InterfaceMap.Remove(typeof (T));
			}
			if (typeof(T) == typeof(ICodecRawInterface)) _rawInterface = null;
			if (typeof(T) == typeof(ICodecBasicInterface)) _basicInterface = null;
		}

		/// <summary>
		/// Finds a registered codec interface specified by type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T GetInterface<T>() where T : ICodecInterface
		{
			ICodecInterface implementation;
			// Returns default(T) when nothing is registered for T.
			return InterfaceMap.TryGetValue(typeof (T), out implementation) ? (T) implementation : default(T);
		}

		/// <summary>
		/// Get the codecs underlying raw interface which is primarily used for diagnostics
		/// </summary>
		public ICodecRawInterface RawInterface
		{
			get { return _rawInterface; }
		}

		/// <summary>
		/// Get the codecs basic interface which exposes common codec APIs across all codec models.
		/// </summary>
		public ICodecBasicInterface BasicInterface
		{
			get { return _basicInterface; }
		}

		/// <summary>
		/// Holds the codec information
		/// </summary>
		public CodecInfo CodecInfo
		{
			get { return _codecInfo; }
		}

		/// <summary>
		/// Disposes this codec endpoint driver instance.
		/// </summary>
		public virtual void Dispose()
		{
			// A failing Dispose is logged so the remaining interfaces are still disposed. The map
			// is not cleared.
			foreach (var intf in InterfaceMap.Values)
			{
				if (intf is IDisposable)
				{
					try
					{
						((IDisposable)intf).Dispose();
					}
					catch (Exception e)
					{
						logger.Error(e, string.Format("Unable to dispose interface {0} for endpoint ({1}) .", intf.GetType(), CodecInfo.EndpointId));
					}
				}
			}
		}

		#endregion

		#region Codec events

		/// <summary>
		/// Event when notification occurs
		/// </summary>
		public event NotifcationEventHandler OnNotification;

		internal void Notify(object sender, string msg, bool isError)
		{
			if (OnNotification != null)
			{
				OnNotification(sender, new NotificationEventArgs(msg, isError));
			}
		}

		internal void Notify(object sender, string msg, NotificationType type, bool isError)
		{
			if (OnNotification != null)
			{
				OnNotification(sender, new NotificationEventArgs(msg, type, isError));
			}
		}

		#endregion
		
		/// <summary>
		/// Static common function that employs the xml interpreter based on Linq Xml.
		/// This is used to construct the D3 codecs oid dictionary which is a xml now.
		/// </summary>
		/// <returns>Oid dictionary with codec configurations loaded from the static xml</returns>
		public static List<Oids> ConstructOidsForCodecs()
		{
			const string oidResourceFile = "Sellano.Codec.D3.XML.OidDictionary.xml";
			var oidContent = XmlStringUtil.LoadResourceFromBinary(oidResourceFile, Assembly.GetExecutingAssembly());
			var oidDictionary = OidDictionary.FromXml(oidContent);

			var baseOidList = oidDictionary.Oids.ToList<Oids>();
			var oidsList = new List<Oids>();
			List<Oid> oidBaseList = new List<Oid>();
			List<Oid> codecOidsList = new List<Oid>();
			foreach (var oid in baseOidList)
			{
				if (!string.IsNullOrEmpty(oid.baseId))
				{
					// This is a Codec that extends another Codec. Find the base Codec and add it.
					string baseCodecId = oid.baseId;
					// The base's oid array is read as it is at this point. It includes the base's
					// own inherited entries only if the base appears earlier in the dictionary.
					Oids baseOids = baseOidList.FirstOrDefault(co => co.codecId == baseCodecId);
					if (baseOids == null)
					{
						// A codec whose base id matches no codec is left out of the returned list
						// entirely.
						continue;
					}

					oidBaseList = baseOids.oid.ToList();

					if (oid.oid == null)
					{
						// With no entries of its own, the derived codec takes the base's full
						// list.
						codecOidsList = oidBaseList;
					}
					else
					{
						codecOidsList = oid.oid.ToList();
						var codecOidsListAdd = codecOidsList;
						List<Oid> oidBaseListRemove = oidBaseList;
						// Entries declared on the derived codec win. A base entry is added only if
						// no derived entry already has its name, so derived {a, b} over base {b,
						// c} gives {a, b, c}.
						codecOidsListAdd.AddRange(oidBaseListRemove.Where(o => !codecOidsList.Select(oidBase => oidBase.name).Contains(o.name)));
					}
					// Replaces the array on the parsed object, so later derived codecs that name
					// this one as base see the merged list.
					oid.oid = codecOidsList.ToArray();
				}
				oidsList.Add(oid);
			}
			return oidsList;
		}
	}
}
