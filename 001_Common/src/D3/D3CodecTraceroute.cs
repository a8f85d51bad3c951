/*
 * Runs a traceroute toward the far end of a call, named by a SIP or H.323 alias, either on demand
 * or queued in the background. The alias is normalized and looked up in the shared
 * EndpointsManager address book. A hostname is then resolved to an IPv4 address by DNS, and the
 * address is passed to the driver's traceroute channel, whose route list comes back as a
 * Traceroute. Background requests are chained onto one task so they run one after another, while
 * one lock guards the in-progress list and the results dictionary that GetBackgroundTracerouteData
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    public class D3CodecTraceroute : ICodecTraceroute
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the latest successful background result per normalized alias. A later failed run
        /// keeps the older entry, and entries are never removed here.
        /// </summary>
        private readonly Dictionary<string, Traceroute> _tracerouteBackgroundResults;
        private readonly object _lockCollectionByAlias = new object();
        /// <summary>
        /// Aliases that are queued or running; a second request for the same alias is dropped until
        /// its run finishes.
        /// </summary>
        private readonly List<string> _aliasesInProgress;
        /// <summary>
        /// Tail of the chain of background runs; each new request continues from it, so runs are
        /// serialized.
        /// </summary>
        private Task _tracerouteCollectionTask;

        public ICodecDriver Parent { get; set; }

        public D3CodecTraceroute()
        {
            _tracerouteBackgroundResults = new Dictionary<string, Traceroute>(StringComparer.OrdinalIgnoreCase);
            _aliasesInProgress = new List<string>();
        }

        /// <summary>
        /// Collects traceroute data for the remote caller. Requires remote command channel. 
        /// </summary>
        public Traceroute TracerouteRemoteCaller(string remoteAlias)
        {
            logger.Trace("{0} started. Parameters: remoteAlias= {1}", LogHelper.LogMethod(), remoteAlias);

            Traceroute result = null;

            try
            {
                if (string.IsNullOrEmpty(remoteAlias))
                {
                    logger.Warn("Can't collect traceroute data for en empty alias. Ignoring it.");
                    return null;
                }

                // Normalizing first makes "SIP:Room@Host" and "room@host" share one address-book
                // key and one background result.
                remoteAlias = NormalizeAlias(remoteAlias);
                var endpointIp = GetRemoteEndpointIpByAlias(remoteAlias);

                if (!string.IsNullOrEmpty(endpointIp))
                {
                    logger.Debug("Successfully received remote caller IP address: {0}, remote alias: {1}.", endpointIp, remoteAlias);
                    result = GetTracerouteDataForRemoteIp(endpointIp);
                    // TargetAlias carries the normalized alias, not the caller's original text.
                    if (result != null)
                        result.TargetAlias = remoteAlias;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a reply element that is not a Route, is logged and
                // reported as null, so a background run always ends in its normal cleanup.
                logger.Error(ex, "Exception occurred during attempt to get traceroute data for remote caller. Remote alias: {0}.", remoteAlias);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Runs background traceroute data collection on remote device.
        /// </summary>
        public void StartBackgroundTracerouteCollection(string remoteAlias)
        {
            logger.Trace("{0} started. Parameters: remoteAlias= {1}", LogHelper.LogMethod(), remoteAlias);

            // The empty check, duplicate check, add and scheduling all happen under one lock, so
            // two concurrent calls for the same alias can't both queue it.
            lock (_lockCollectionByAlias)
            {
                if (string.IsNullOrEmpty(remoteAlias))
                {
                    logger.Warn("Can't collect traceroute data in background for en empty alias. Ignoring it.");
                    return;
                }

                remoteAlias = NormalizeAlias(remoteAlias);

                if (_aliasesInProgress.Contains(remoteAlias))
                {
                    logger.Debug("Detected attempt to run background traceroute data collection for the same alias which was already queued for collection. Ignoring it. Alias: {0}", remoteAlias);
                    return;
                }
                _aliasesInProgress.Add(remoteAlias);

                // The traceroute itself runs outside the lock; only storing the result and
                // clearing the in-progress mark take it, so readers aren't blocked during network
                // work.
                Action collectionAction =
                    () =>
                    {
                        var tracerouteData = TracerouteRemoteCaller(remoteAlias);
                        lock (_lockCollectionByAlias)
                        {
                            if (tracerouteData != null)
                            {
                                logger.Debug("Background collection of traceroute data has succeeded. Storing it in our dictionary. Alias: {0}.", remoteAlias);
                                _tracerouteBackgroundResults[remoteAlias] = tracerouteData;
                            }

                            // The mark is removed whether or not data came back, so a failed alias
                            // can be requested again.
                            _aliasesInProgress.Remove(remoteAlias);
                        }
                    };

                // The first request creates and starts the task; later ones are appended with
                // ContinueWith, which by default runs after the previous run ends, even a faulted
                // one. For example, requests for A then B trace A fully, then B.
                if (_tracerouteCollectionTask == null)
                {
                    logger.Debug("Starting background collection of traceroute data using new task. Alias: {0}.", remoteAlias);
                    _tracerouteCollectionTask = new Task(collectionAction);
                    _tracerouteCollectionTask.Start();
                }
                else
                {
                    logger.Debug("Starting background collection of traceroute data using existing task continuation. Alias: {0}.", remoteAlias);
                    _tracerouteCollectionTask = _tracerouteCollectionTask.ContinueWith(task => collectionAction());
                }
            }
        }

        /// <summary>
        /// Gets collected traceroute data from background collection. It will return null in case if there is no data available or in case if it's in progress.
        /// Requires remote command channel. To start background collection call new function: StartBackgroundTracerouteCollection.
        /// </summary>
        public Traceroute GetBackgroundTracerouteData(string remoteAlias)
        {
            logger.Trace("{0} started. Parameters: remoteAlias= {1}", LogHelper.LogMethod(), remoteAlias);
            // Lookup uses the normalized alias, so the caller may pass the raw form used to start
            // collection. Null comes back while a first run is pending or after runs that all
            // failed.
            remoteAlias = NormalizeAlias(remoteAlias);

            lock (_lockCollectionByAlias)
            {
                return _tracerouteBackgroundResults.ContainsKey(remoteAlias) ? _tracerouteBackgroundResults[remoteAlias] : null;
            }
        }

        private Traceroute GetTracerouteDataForRemoteIp(string remoteIp)
        {
            Traceroute result = null;
            ID3CodecDriver cdr = (ID3CodecDriver)Parent;
            // The command text comes from the driver definition and runs on the dedicated
            // traceroute channel, with the target IP as its only argument.
            XstCommand cmd = cdr.DriverDefinition.FindCommand("CallerTraceroute");
            if (cmd != null)
            {
                var result1 = cdr.tracerouteChannel.ExecCommand(cmd.cmd, new object[] { remoteIp });
                var tracerouteData = (object[])result1;
                if (tracerouteData != null && tracerouteData.Length > 0)
                {
                    logger.Debug("Successfully received traceroute data for device with IP address: {0}. Number of routes: {1}", remoteIp, tracerouteData.Count());
                    // Every reply element must be a Route; ToList forces the cast here, so a
                    // mismatch throws to TracerouteRemoteCaller, which returns null.
                    result = new Traceroute { TargetIP = remoteIp, Routes = tracerouteData.Cast<Route>().ToList() };
                }
                else
                {
                    logger.Warn("Traceroute data is not available for device with IP address: {0}.", remoteIp);
                }
            }
            return result;
        }

        private string GetRemoteEndpointIpByAlias(string remoteAlias)
        {
            // An alias missing from the shared address book yields null, and
            // TracerouteRemoteCaller then returns null without tracing.
            if (!EndpointsManager.EndpointsAddressBook.ContainsKey(remoteAlias))
            {
                logger.Debug("Remote endpoint IP wasn't found in our dictionary for provided alias. Alias: {0}.", remoteAlias);
                return null;
            }

            var endpointIpOrHostname = EndpointsManager.EndpointsAddressBook[remoteAlias];
            if (IsValidIpAddress(endpointIpOrHostname))
            {
                return endpointIpOrHostname;
            }

            // In case if it's a hostname.
            return TryGetIpAddressByHost(endpointIpOrHostname);
        }

        private bool IsValidIpAddress(string host)
        {
            IPAddress address;
            // TryParse accepts both IPv4 and IPv6 text, so a stored IPv6 address is used as is,
            // while hostnames resolve only to IPv4.
            return IPAddress.TryParse(host, out address);
        }

        private string TryGetIpAddressByHost(string endpointHostname)
        {
            string ipAddress = null;
            try
            {
                var entry = Dns.GetHostEntry(endpointHostname);
                // Only IPv4 addresses are kept and the first one wins; a DNS error or a host with
                // no IPv4 address gives null.
                var validAddresses = entry.AddressList.Where(addr => addr.AddressFamily == AddressFamily.InterNetwork);
                if (validAddresses.Any())
                {
                    ipAddress = validAddresses.First().ToString();
                }
                else 
                {
                    logger.Warn("Unable to get IP4 address from hostname. Endpoint hostname: {0}.", endpointHostname);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception occurred during attempt to get IP4 address from hostname. Endpoint hostname: {0}.", endpointHostname);
            }
            return ipAddress;
        }

        private string NormalizeAlias(string remoteAlias)
        {
            // Lowercase and trim, then strip one "sip:" or "h323:" prefix and trim again, so "
            // SIP: Room@Host " becomes "room@host".
            var normalizedAlias = remoteAlias.ToLower().Trim();
            if (normalizedAlias.StartsWith("sip:"))
            {
                normalizedAlias = normalizedAlias.Substring(4).Trim();
            }
            else if(normalizedAlias.StartsWith("h323:"))
            {
                normalizedAlias = normalizedAlias.Substring(5).Trim();                    
            }

            return normalizedAlias;
        }
    }
}
