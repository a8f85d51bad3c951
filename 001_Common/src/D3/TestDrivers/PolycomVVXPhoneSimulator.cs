/*
 * Simulates a phone's HTTP management interface for tests by answering GET requests with fixed
 * JSON, HTML or empty replies instead of contacting a device. The reply depends on two inputs: the
 * settable State property, which picks a scenario, and the absolute path of the requested URL,
 * which picks a canned body within that scenario. Callers assign State before calling Get, and the
 * constructor starts in the in-call scenario. The three path-serving scenarios answer the same set
 * of paths, so one request sequence can be replayed against registered, unregistered and in-call
 * devices. Nothing changes between calls, so repeated requests return identical replies.
 */
using Sellano.Common;
using System;
using System.Net;

namespace Sellano.Codec.D3.TestDrivers
{
    /// <summary>
    /// Polycom VVX Spectralink
    /// </summary>
    internal class PolycomVVXPhoneSimulator : HttpInterface
    {
        /// <summary>
        /// State of the endpoint
        /// </summary>
        public enum EndpointState
        {
            /// <summary>
            /// The simulated endpoint state: Not Registered to a gatekeeper
            /// </summary>
            NotRegisterd = 0,

            /// <summary>
            /// The simulated endpoint state: Registered and available
            /// </summary>
            Available,

            /// <summary>
            /// The simulated endpoint state: In a call
            /// </summary>
            InCall,

            /// <summary>
            /// The simulated endpoint state: Busy
            /// </summary>
            Busy,

            /// <summary>
            /// The simulated endpoint state: BadPassword
            /// </summary>
            BadPassword,

            /// <summary>
            /// The simulated endpoint state: NotResponsing
            /// </summary>
            NotResponsing
        }

        /// <summary>
        /// State of the endpoint
        /// </summary>
        public EndpointState State { get; set; }


        /// <summary>
        /// Starts in InCall rather than in the enum's zero value NotRegisterd, so a freshly created
        /// simulator answers with the connected-call replies until a test assigns another State.
        /// </summary>
        public PolycomVVXPhoneSimulator()
        {
            State = EndpointState.InCall;
        }


        /// <summary>
        /// Get results from the endpoint using a GET http request
        /// </summary>
        /// <param name="url">the URI</param>
        /// <param name="statusCode">result StatusCode</param>
        /// <returns>Reply</returns>
        public new string Get(string url, out HttpStatusCode statusCode)
        {
            // Get is declared with new, so it hides the base method rather than overriding it:
            // this body runs only when the caller's reference has the simulator's type, while a
            // call through an HttpInterface-typed reference runs the base Get instead.
            string returnString = "";
            // NotFound is the fallback status, and assigning it here satisfies the rule that an
            // out parameter must be set before any normal return. Each matched path overwrites it
            // with OK, Busy with Forbidden and BadPassword with Unauthorized; a State value
            // outside the declared members, such as an int cast to EndpointState, matches no case
            // and keeps NotFound.
            statusCode = HttpStatusCode.NotFound;

            // build the request Uri from $url
            Uri requestUri = new Uri(url);

            //Return the canned reply for the current state
            switch (State)
            {
                // Models a device that never answers: the calling thread is blocked for 30 * 1000
                // ms, that is 30 seconds, and then TimeoutException is thrown. The URL has already
                // been parsed by this point, so a malformed URL fails at once instead of waiting.
                case EndpointState.NotResponsing:
                    System.Threading.Thread.Sleep(30 * 1000);
                    // Thrown instead of returned, so neither the body nor statusCode reaches the
                    // caller and the caller's exception path is exercised; every Get call in this
                    // state costs the full 30 seconds before the exception appears.
                    throw new System.TimeoutException();

                // Registered and idle scenario: the line is reported registered, the SIP status
                // shows one Register event and no calls, and status polling reports Idle.
                case EndpointState.Available:

                    switch (requestUri.AbsolutePath)
                    {
                        // The device info body differs between scenarios only in its uptime text,
                        // so a test can tell which scenario answered from this reply alone.
                        case "/api/v1/mgmt/device/info":
                            returnString = "{\"data\": {\"ModelNumber\": \"RealPresence Trio 8800\", \"DeviceType\": \"hardwareEndpoint\", \"FirmwareRelease\": \"5.5.2.11338\", \"DeviceVendor\": \"Polycom\", \"UpTimeSinceLastReboot\": \"1 Day 16:14:49\", \"IPV4Address\": \"10.100.20.143\", \"MACAddress\": \"64167f1eeb0e\", \"IPV6Address\": \"::\", \"AttachedHardware\": {}}, \"Status\": \"2000\"}";
                            // Every matched path answers HTTP OK; failure conditions come from the
                            // state, not from the path.
                            statusCode = HttpStatusCode.OK;
                            break;

                        // This network info body is the same in all three path-serving scenarios.
                        case "/api/v1/mgmt/network/info":
                            returnString = "{\"data\": {\"DHCPOption60Format\": \"ASCII String\", \"DHCP\": \"enabled\", \"SubnetMask\": \"255.255.255.0\", \"LANPortStatus\": \"active\", \"ZTPStatus\": \"disabled\", \"UpgradeServer\": \"http://downloads.polycom.com/voice/software/Polycom_UC_Software_5_5_2_11338_AC_Trio8800_release/\", \"IPV4Address\": \"10.100.20.143\", \"DNSDomain\": \"\", \"CDPCompability\": \"enabled\", \"DHCPServer\": \"10.100.20.1\", \"VLANIDOption\": \"129\", \"DHCPBootServerUseOption\": \"Custom+Option66\", \"DHCPBootServerOption\": \"161\", \"DHCPBootServerOptionType\": \"String\", \"IPV6Address\": \"::\", \"LLDP\": \"enabled\", \"DefaultGateway\": \"10.100.20.1\", \"DNSServer\": \"10.100.10.10\", \"AlternateDNSServer\": \"10.100.10.12\", \"SNTPAddress\": \"north-america.pool.ntp.org\", \"LANSpeed\": \"1000MB\", \"VLANID\": \"20\", \"VLANDiscoveryMode\": \"Fixed\", \"ProvServerAddress\": \"\", \"ProvServerType\": \"FTP\", \"ProvServerUser\": \"PlcmSpIp\"}, \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // RegistrationStatus is registered here; the NotRegisterd scenario returns
                        // the same object with unregistered, which is the field a caller would
                        // compare.
                        case "/api/v1/mgmt/lineInfo":
                            returnString = "{\"data\": [{\"SIPAddress\": \"3940\", \"LineNumber\": \"1\", \"RegistrationStatus\": \"registered\", \"Label\": \"3940\", \"LineType\": \"private\", \"Port\": \"5060\", \"ProxyAddress\": \"10.200.30.60\", \"UserID\": \"3940\", \"Protocol\": \"SIP\"}], \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // Counter values are fixed strings, so they never grow between calls; each
                        // scenario carries its own pair.
                        case "/api/v1/mgmt/network/stats":
                            returnString = "{\"data\": {\"UpTime\": \"1 day 16:14:49\", \"RxPackets\": \"6190840\", \"TxPackets\": \"5714266\"}, \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // The combined log holds Received, Missed and Placed arrays in one data
                        // object. Its Placed array here has 7 entries and matches the separate
                        // placed reply below, so a test can check that both endpoints agree.
                        case "/api/v1/mgmt/callLogs":
                            returnString = "{\"data\": {\"Received\": [], \"Missed\": [], \"Placed\": [{\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T16:40:56\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:04\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:18\", \"RemotePartyName\": \"sip:4\", \"RemotePartyNumber\": \"sip:4\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"1 min 12 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:55:36\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:14\", \"RemotePartyName\": \"DEV-C20-1\", \"RemotePartyNumber\": \"3510\", \"Duration\": \"15 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"18 secs\"}]}, \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // Missed and received logs are empty arrays in every scenario, which
                        // exercises a caller's handling of a successful reply with no entries.
                        case "/api/v1/mgmt/callLogs/missed":
                            returnString = "{\"data\": [], \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        case "/api/v1/mgmt/callLogs/received":
                            returnString = "{\"data\": [], \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // Same 7 entries as the Placed array of the combined log, but returned as
                        // a bare data array instead of inside an object.
                        case "/api/v1/mgmt/callLogs/placed":
                            returnString = "{\"data\": [{\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T16:40:56\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:04\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:18\", \"RemotePartyName\": \"sip:4\", \"RemotePartyNumber\": \"sip:4\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"1 min 12 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:55:36\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:14\", \"RemotePartyName\": \"DEV-C20-1\", \"RemotePartyNumber\": \"3510\", \"Duration\": \"15 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"18 secs\"}], \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // HTTP status is OK, yet the body has no data object and its JSON Status
                        // field differs from the other replies, so a caller must check the body's
                        // Status and not only the HTTP code. All three path-serving scenarios
                        // return this same body.
                        case "/api/v1/mgmt/getPresence":
                            returnString = "{\"Status\": \"4004\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // One user with a single Register event in Registered state, TotalCalls 0
                        // and no Calls array.
                        case "/api/v1/webCallControl/sipStatus":
                            returnString = "{\"data\": {\"TotalUser\": \"1\", \"User\": [{\"Name\": \"3940\", \"LineNumber\": \"1\", \"Events\": [{\"Type\": \"Register\", \"Expires\": \"107\", \"RegistrationState\": \"Registered\", \"CallID\": \"6b0f166cbd6b5173a6a1c915331eeb0e\", \"Overlap\": \"120\"}], \"TotalCalls\": \"0\", \"TotalEvents\": \"1\"}]}, \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // With no call in progress, only a Status field is returned, in the same
                        // shape as the presence reply.
                        case "/api/v1/webCallControl/callStatus":
                            returnString = "{\"Status\": \"4007\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // Idle state; StateData names the time of the last call as plain text.
                        case "/api/v1/mgmt/pollForStatus":
                            returnString = "{\"data\": {\"StateData\": \"Time of last call 2017-11-28T18:05:37\", \"State\": \"Idle\"}, \"Status\": \"2000\"}";
                            statusCode = HttpStatusCode.OK;
                            break;

                        // Unknown paths get NotFound with an empty body; the assignment repeats
                        // the fallback set at the top of the method.
                        default:
                            statusCode = HttpStatusCode.NotFound;
                            break;
                    }
                    break;

                // Unregistered scenario, the enum's zero value: device and network replies look
                // like the other scenarios, but lineInfo reports unregistered and sipStatus
                // reports a Register event still in progress.
                case EndpointState.NotRegisterd:
                    {
                        switch (requestUri.AbsolutePath)
                        {
                            case "/api/v1/mgmt/device/info":
                                // Only the uptime text differs from the other scenarios' device
                                // info.
                                returnString = "{\"data\": {\"ModelNumber\": \"RealPresence Trio 8800\", \"DeviceType\": \"hardwareEndpoint\", \"FirmwareRelease\": \"5.5.2.11338\", \"DeviceVendor\": \"Polycom\", \"UpTimeSinceLastReboot\": \"1 Day 17:17:50\", \"IPV4Address\": \"10.100.20.143\", \"MACAddress\": \"64167f1eeb0e\", \"IPV6Address\": \"::\", \"AttachedHardware\": {}}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/network/info":
                                returnString = "{\"data\": {\"DHCPOption60Format\": \"ASCII String\", \"DHCP\": \"enabled\", \"SubnetMask\": \"255.255.255.0\", \"LANPortStatus\": \"active\", \"ZTPStatus\": \"disabled\", \"UpgradeServer\": \"http://downloads.polycom.com/voice/software/Polycom_UC_Software_5_5_2_11338_AC_Trio8800_release/\", \"IPV4Address\": \"10.100.20.143\", \"DNSDomain\": \"\", \"CDPCompability\": \"enabled\", \"DHCPServer\": \"10.100.20.1\", \"VLANIDOption\": \"129\", \"DHCPBootServerUseOption\": \"Custom+Option66\", \"DHCPBootServerOption\": \"161\", \"DHCPBootServerOptionType\": \"String\", \"IPV6Address\": \"::\", \"LLDP\": \"enabled\", \"DefaultGateway\": \"10.100.20.1\", \"DNSServer\": \"10.100.10.10\", \"AlternateDNSServer\": \"10.100.10.12\", \"SNTPAddress\": \"north-america.pool.ntp.org\", \"LANSpeed\": \"1000MB\", \"VLANID\": \"20\", \"VLANDiscoveryMode\": \"Fixed\", \"ProvServerAddress\": \"\", \"ProvServerType\": \"FTP\", \"ProvServerUser\": \"PlcmSpIp\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/lineInfo":
                                // Identical to the registered line object except
                                // RegistrationStatus, which is unregistered.
                                returnString = "{\"data\": [{\"SIPAddress\": \"3940\", \"LineNumber\": \"1\", \"RegistrationStatus\": \"unregistered\", \"Label\": \"3940\", \"LineType\": \"private\", \"Port\": \"5060\", \"ProxyAddress\": \"10.200.30.60\", \"UserID\": \"3940\", \"Protocol\": \"SIP\"}], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/network/stats":
                                // Larger counters than the Available scenario's, again fixed for
                                // every call.
                                returnString = "{\"data\": {\"UpTime\": \"1 day 17:17:50\", \"RxPackets\": \"6712068\", \"TxPackets\": \"6221790\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs":
                                // The Placed array here has 10 entries, the longest of the three
                                // scenarios, and matches the separate placed reply below.
                                returnString = "{\"data\": {\"Received\": [], \"Missed\": [], \"Placed\": [{\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T16:40:56\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:04\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:18\", \"RemotePartyName\": \"sip:4\", \"RemotePartyNumber\": \"sip:4\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"1 min 12 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:55:36\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:14\", \"RemotePartyName\": \"DEV-C20-1\", \"RemotePartyNumber\": \"3510\", \"Duration\": \"15 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"18 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:54:29\", \"RemotePartyName\": \"4920\", \"RemotePartyNumber\": \"4920\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:56:31\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:58:07\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"19 mins 41 secs\"}]}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs/missed":
                                returnString = "{\"data\": [], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs/received":
                                returnString = "{\"data\": [], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs/placed":
                                // Same 10 entries as the combined log's Placed array, as a bare
                                // data array.
                                returnString = "{\"data\": [{\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T16:40:56\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:04\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:18\", \"RemotePartyName\": \"sip:4\", \"RemotePartyNumber\": \"sip:4\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"1 min 12 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:55:36\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:14\", \"RemotePartyName\": \"DEV-C20-1\", \"RemotePartyNumber\": \"3510\", \"Duration\": \"15 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"18 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:54:29\", \"RemotePartyName\": \"4920\", \"RemotePartyNumber\": \"4920\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:56:31\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:58:07\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"19 mins 41 secs\"}], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/getPresence":
                                returnString = "{\"Status\": \"4004\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/webCallControl/sipStatus":
                                // The Register event is in Registering state with an empty CallID
                                // and no Overlap field, unlike the registered scenarios, so a
                                // caller reading those fields must handle an empty or absent
                                // value.
                                returnString = "{\"data\": {\"TotalUser\": \"1\", \"User\": [{\"Name\": \"3940\", \"LineNumber\": \"1\", \"Events\": [{\"Type\": \"Register\", \"Expires\": \"69\", \"RegistrationState\": \"Registering\", \"CallID\": \"\"}], \"TotalCalls\": \"0\", \"TotalEvents\": \"1\"}]}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/webCallControl/callStatus":
                                // No call in progress, so only a Status field is returned, as in
                                // the Available scenario.
                                returnString = "{\"Status\": \"4007\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/pollForStatus":
                                // Still Idle, with StateData naming a later last call than the
                                // Available scenario.
                                returnString = "{\"data\": {\"StateData\": \"Time of last call 2017-11-30T10:58:07\", \"State\": \"Idle\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;


                            // Unknown paths get NotFound with an empty body.
                            default:
                                statusCode = HttpStatusCode.NotFound;
                                break;

                        }
                    }
                    break;

                // Busy rejects every path with Forbidden and an empty body; the path is never
                // inspected.
                case EndpointState.Busy:
                    statusCode = HttpStatusCode.Forbidden;
                    break;

                case EndpointState.BadPassword:
                    // An HTML error page instead of JSON is returned for every path, so a caller
                    // that parses the body as JSON before checking the status code fails here.
                    returnString = "<!DOCTYPE HTML PUBLIC \" -//IETF//DTD HTML 2.0//EN\">\n<html><head><title>401 Unauthorized</title></head><body>\nAuthorization failed.\n</body></html>";
                    // Unauthorized is set together with the HTML body, making this the only non-OK
                    // outcome that carries a non-empty body.
                    statusCode = HttpStatusCode.Unauthorized;
                    break;

                // In-call scenario and the constructor's starting state: the line is registered,
                // sipStatus lists one connected call, callStatus returns call details and status
                // polling reports Active.
                case EndpointState.InCall:
                    {
                        switch (requestUri.AbsolutePath)
                        {

                            case "/api/v1/mgmt/device/info":
                                // Only the uptime text differs from the other scenarios' device
                                // info.
                                returnString = "{\"data\": {\"ModelNumber\": \"RealPresence Trio 8800\", \"DeviceType\": \"hardwareEndpoint\", \"FirmwareRelease\": \"5.5.2.11338\", \"DeviceVendor\": \"Polycom\", \"UpTimeSinceLastReboot\": \"1 Day 17:04:42\", \"IPV4Address\": \"10.100.20.143\", \"MACAddress\": \"64167f1eeb0e\", \"IPV6Address\": \"::\", \"AttachedHardware\": {}}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/network/info":
                                returnString = "{\"data\": {\"DHCPOption60Format\": \"ASCII String\", \"DHCP\": \"enabled\", \"SubnetMask\": \"255.255.255.0\", \"LANPortStatus\": \"active\", \"ZTPStatus\": \"disabled\", \"UpgradeServer\": \"http://downloads.polycom.com/voice/software/Polycom_UC_Software_5_5_2_11338_AC_Trio8800_release/\", \"IPV4Address\": \"10.100.20.143\", \"DNSDomain\": \"\", \"CDPCompability\": \"enabled\", \"DHCPServer\": \"10.100.20.1\", \"VLANIDOption\": \"129\", \"DHCPBootServerUseOption\": \"Custom+Option66\", \"DHCPBootServerOption\": \"161\", \"DHCPBootServerOptionType\": \"String\", \"IPV6Address\": \"::\", \"LLDP\": \"enabled\", \"DefaultGateway\": \"10.100.20.1\", \"DNSServer\": \"10.100.10.10\", \"AlternateDNSServer\": \"10.100.10.12\", \"SNTPAddress\": \"north-america.pool.ntp.org\", \"LANSpeed\": \"1000MB\", \"VLANID\": \"20\", \"VLANDiscoveryMode\": \"Fixed\", \"ProvServerAddress\": \"\", \"ProvServerType\": \"FTP\", \"ProvServerUser\": \"PlcmSpIp\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/lineInfo":
                                // Registered, the same object as in the Available scenario.
                                returnString = "{\"data\": [{\"SIPAddress\": \"3940\", \"LineNumber\": \"1\", \"RegistrationStatus\": \"registered\", \"Label\": \"3940\", \"LineType\": \"private\", \"Port\": \"5060\", \"ProxyAddress\": \"10.200.30.60\", \"UserID\": \"3940\", \"Protocol\": \"SIP\"}], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/network/stats":
                                // Counters fall between the other two scenarios' values and stay
                                // fixed.
                                returnString = "{\"data\": {\"UpTime\": \"1 day 17:04:43\", \"RxPackets\": \"6478255\", \"TxPackets\": \"5991209\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs":
                                // The Placed array here has 9 entries, matching the separate
                                // placed reply below; Received and Missed stay empty.
                                returnString = "{\"data\": {\"Received\": [], \"Missed\": [], \"Placed\": [{\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T16:40:56\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:04\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:18\", \"RemotePartyName\": \"sip:4\", \"RemotePartyNumber\": \"sip:4\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"1 min 12 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:55:36\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:14\", \"RemotePartyName\": \"DEV-C20-1\", \"RemotePartyNumber\": \"3510\", \"Duration\": \"15 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"18 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:54:29\", \"RemotePartyName\": \"4920\", \"RemotePartyNumber\": \"4920\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:56:31\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}]}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs/missed":
                                returnString = "{\"data\": [], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs/received":
                                returnString = "{\"data\": [], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/callLogs/placed":
                                // Same 9 entries as the combined log's Placed array, as a bare
                                // data array.
                                returnString = "{\"data\": [{\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T16:40:56\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:04\", \"RemotePartyName\": \"4982\", \"RemotePartyNumber\": \"4982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:18\", \"RemotePartyName\": \"sip:4\", \"RemotePartyNumber\": \"sip:4\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:33:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"1 min 12 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T17:55:36\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:14\", \"RemotePartyName\": \"DEV-C20-1\", \"RemotePartyNumber\": \"3510\", \"Duration\": \"15 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-28T18:05:37\", \"RemotePartyName\": \"Dana Fielding\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"18 secs\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:54:29\", \"RemotePartyName\": \"4920\", \"RemotePartyNumber\": \"4920\", \"Duration\": \"\"}, {\"LineNumber\": \"1\", \"StartTime\": \"2017-11-30T10:56:31\", \"RemotePartyName\": \"3982\", \"RemotePartyNumber\": \"3982\", \"Duration\": \"\"}], \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/getPresence":
                                returnString = "{\"Status\": \"4004\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/webCallControl/sipStatus":
                                // TotalCalls is 1 and a Calls array lists one Connected call, next
                                // to the same Registered Register event the Available scenario
                                // reports; the call carries its own CallID, distinct from the
                                // Register event's.
                                returnString = "{\"data\": {\"TotalUser\": \"1\", \"User\": [{\"Name\": \"3940\", \"LineNumber\": \"1\", \"Events\": [{\"Type\": \"Register\", \"Expires\": \"1\", \"RegistrationState\": \"Registered\", \"CallID\": \"6b0f166cbd6b5173a6a1c915331eeb0e\", \"Overlap\": \"120\"}], \"TotalCalls\": \"1\", \"Calls\": [{\"CallState\": \"Connected\", \"CallID\": \"d57f19e0f32dbbb5efb2b055061eeb0e\"}], \"TotalEvents\": \"1\"}]}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/webCallControl/callStatus":
                                // Only in this scenario does callStatus return a data object,
                                // describing one outgoing Connected call; DurationInSeconds is a
                                // string of digits, 546, that a caller must convert itself.
                                returnString = "{\"data\": {\"RemotePartyNumber\": \"3982\", \"CallHandle\": \"0x35ca4e8\", \"Type\": \"Outgoing\", \"RemotePartyName\": \"Dana Fielding\", \"Protocol\": \"Sip\", \"LineId\": \"1\", \"CallState\": \"Connected\", \"DurationInSeconds\": \"546\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            case "/api/v1/mgmt/pollForStatus":
                                // Reports Active with 547 seconds in StateData while callStatus
                                // reports 546; both values are fixed, so neither advances between
                                // calls.
                                returnString = "{\"data\": {\"State\": \"Active\", \"StateData\": \"Active call duration 547 seconds\"}, \"Status\": \"2000\"}";
                                statusCode = HttpStatusCode.OK;
                                break;

                            // Unknown paths get NotFound with an empty body.
                            default:
                                statusCode = HttpStatusCode.NotFound;
                                break;
                        }
                    }
                    break;
            }

            // Reached in every state except NotResponsing. The body is empty exactly when
            // statusCode is NotFound or Forbidden; each OK case and the Unauthorized case carry a
            // non-empty body.
            return returnString;
        }

    }
}
