/*
 * Plain data records for directory contacts, directory folders and a managed codec's connection
 * and identity details. CodecInfo is the record passed to the driver manager, which queries the
 * factory with it before a driver is loaded. Its helpers build a log line and classify the codec
 * by MajorType or CodecType.
 */
namespace Sellano.Codec
{
    using System.Text;

    using Newtonsoft.Json;

    public class DirectoryEntry
    {
        public string Name;
        public string Number;
        public string CallRate;
        public string CallType;
        public string SecondNumber;
        public string SubAddress;
        public string DialProfile;
        public bool IsRestrict;
        public bool IsGlobal;
        public bool IsCorp;
        public string ContactId;
        public bool IsAvailable;
        public bool RequiresPin; 

        /// <summary>
        /// CallRate and CallType stay null while the other strings start empty; IsCorp and
        /// IsAvailable start true.
        /// </summary>
        public DirectoryEntry()
        {
            Name = "";
            Number = "";
            SecondNumber = "";
            SubAddress = "";
            DialProfile = "";
            IsRestrict = false;
            IsGlobal = false;
            IsCorp = true;           // EQTORR-17246 
            ContactId = "";
            IsAvailable = true;
            RequiresPin = false;
        }
    }

    public class FolderEntry
    {
        public string Name;
        public string FolderId;
        public string Id;

        public FolderEntry()
        {
            Name = "";
            FolderId = "";
            Id = "";
        }
    }

    /// <summary>
    /// Record for storing codec information.
    /// </summary>
    public class CodecInfo
    {
        /// <summary>
        /// Constructs the codec for API 1.0 version.
        /// </summary>
        public CodecInfo()
        {
            // Fields not set here keep their defaults: null strings and zero numbers, with
            // MajorType set to "Cisco" by its initializer.
            ApiVersion = 1;
        }

        public long EndpointId;
        public string Name;
        public string Host;
        public int Port;
        public string UserName;
        public string Password;
        public Protocol Protocol;
        public Codec.D3.SnmpParams snmpParams;
        public string ProductId;
        public string MajorType = "Cisco";
        public string CodecType;
        public string CodecSubType;
        public string Model;
        public string FirmwareVersion;
        public string HardwareRevision;
        public string RegistrationInfo;
        public int ApiVersion;
        public string SerialNumber;
        public string Gatekeeper;
        public CodecStatus Status;
        public string SystemId;
        internal string MultiSite;
        public int MaxNumCalls;
        public Protocol ActualProtocol;
        public bool AllowHTTP;
        public bool AllowHTTPS;
        public bool AllowSSH;
        public long AvgRequestTime;
        public AvControllerInfo AvControllerInfo;
        public string MiscData;
        public string Reserved;
        public string driverID;
        public string driverQualification;

        /// <summary>
        /// Password, Port, EndpointId and the driver fields are left out of the text. snmpParams
        /// must be non-null because its ToString is called directly. Null string fields append
        /// nothing, leaving entries such as "Model=,".
        /// </summary>
        public string ToPrintString()
        {
            var sb = new StringBuilder();
            sb.Append("CodecInfo[");
            sb.Append("Host=").Append(Host).Append(',');
            sb.Append("Username=").Append(UserName).Append(',');
            sb.Append("Protocol=").Append(Protocol).Append(',');
            sb.Append("SnmpVersion=").Append(snmpParams.ToString()).Append(',');
            sb.Append("ProductId=").Append(ProductId).Append(',');
            sb.Append("MajorType=").Append(MajorType).Append(',');
            sb.Append("Model=").Append(Model).Append(',');
            sb.Append("CodecType=").Append(CodecType).Append(',');
            sb.Append("CodecSubType=").Append(CodecSubType).Append(',');
            sb.Append("FirmwareVersion=").Append(FirmwareVersion).Append(',');
            sb.Append("HardwareRevision=").Append(HardwareRevision).Append(',');
            sb.Append("ApiVersion=").Append(ApiVersion).Append(',');
            sb.Append("SerialNumber=").Append(SerialNumber).Append(',');
            sb.Append("Gatekeeper=").Append(Gatekeeper).Append(',');
            sb.Append("Status=").Append(Status).Append(',');
            sb.Append("SystemId=").Append(SystemId).Append(',');
            sb.Append("MultiSite=").Append(MultiSite).Append(',');
            sb.Append("MaxNumCalls=").Append(MaxNumCalls);
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// A case-insensitive prefix test under the current culture, so "Other", "other-vendor" and
        /// "OTHERS" all match. The default "Cisco" and a null MajorType both return false.
        /// </summary>
        public bool IsNonCisco()
        {
            return MajorType != null &&
                   MajorType.StartsWith("Other",
                                        true,
                                        global::System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// An exact, case-sensitive match on CodecType, not MajorType, so "vidyo" or "Vidyo Room"
        /// returns false; IsPolycom follows the same rule.
        /// </summary>
        public bool IsVidyo()
        {
            var rv = false;

            if (CodecType == "Vidyo")
                rv = true;
            return rv;
        }

        public bool IsPolycom()
        {
            var rv = false;

            if (CodecType == "Polycom")
                rv = true;
            return rv;
        }
    }
}
