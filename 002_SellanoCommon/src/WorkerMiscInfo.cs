/*
 * Collects a snapshot of facts about the machine and the process environment as string pairs. Get
 * calls each helper once and builds the dictionary. The registry and DNS helpers swallow errors
 * and fall back to empty or null values, while the FQDN and service-account lookups let exceptions
 * propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Linq;
using System.Security.Permissions;

namespace Sellano.Common
{
    public class WorkerMiscInfo
    {
        /// <summary>
        /// Milliseconds since system start, as a 64-bit count.
        /// </summary>
        [DllImport("kernel32")]
        static extern ulong GetTickCount64();

        public static Dictionary<string, string> Get()
        {
            string hostName = null;
            string ipAddresses = null;
            // Both values stay null if the DNS lookup fails before setting them; hostname can be
            // set while ipaddresses stays null.
            GetHostnameAndIpAddresses(ref hostName, ref ipAddresses);

            return new Dictionary<string, string> {
                {"ipaddresses", ipAddresses},
                {"hostname", hostName},
                {"osversion", Environment.OSVersion.ToString()},
                {"os", OSVersionFriendlyName()},
                {"osuser", Environment.UserName},
                {"domain", Environment.UserDomainName},
                {"cpucores", Environment.ProcessorCount.ToString()},
                {"uptime", GetUpTime().ToString()},
                {"timezone", GetUtcTimeZoneOffset()},
                {"fqdn", GetFQDN()},
                {"account", GetAccountOfWindowsService("vAnalyticsDataCollectorService")},
            };
        }

        /// <summary>
        /// Returns empty when the key is missing or any error occurs, including a value that is not
        /// a string, but returns null when the value name is absent.
        /// </summary>
        private static string HKLM_GetString(string path, string key)
        {
            try {
                var rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (rk == null) return string.Empty;
                return (string) rk.GetValue(key);
            }
            catch {
                return string.Empty;
            }
        }

        /// <summary>
        /// return something like "Microsoft Windows Server 2008 R2 Service Pack 1"
        /// </summary>
        static string OSVersionFriendlyName()
        {
            string ProductName =
                HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            string CSDVersion =
                HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");
            if (!string.IsNullOrEmpty(ProductName))
            {
                // Prefixes "Microsoft" unless the name already starts with it. Trim removes the
                // blank left by a missing prefix or service pack, so "Windows Pro" with no
                // CSDVersion becomes "Microsoft Windows Pro".
                return string.Format("{0} {1} {2}",
                    ProductName.StartsWith("Microsoft") ? string.Empty : "Microsoft"
                    , ProductName
                    , CSDVersion).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Host name should be at least some combination of computer and domain names.
        /// Value may vary depending on environment.
        /// </summary>
        static void GetHostnameAndIpAddresses(ref string hostname, ref string ipaddresses)
        {
            try
            {
                hostname = Dns.GetHostName();
                var hent = Dns.GetHostEntry(hostname);
                if (hent != null && hent.AddressList != null)
                {
                    // All resolved addresses, IPv4 and IPv6, joined with commas.
                    ipaddresses = string.Join(",", hent.AddressList.Select(x => x.ToString()));
                }
            }
            catch { }
        }

        static TimeSpan GetUpTime()
        {
            return TimeSpan.FromMilliseconds(GetTickCount64());
        }

        static string GetFQDN()
        {
            var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var hostName = Dns.GetHostName();

            // An empty domain becomes "." and is not appended. Host "pc1" with domain
            // "example.local" gives "pc1.example.local", and a host that already ends with that
            // suffix is left alone.
            domainName = "." + domainName;
            if (domainName != "." && !hostName.EndsWith(domainName))  // if there is a domain name and hostname does not already include it
                hostName += domainName;          // add the domain name part

            return hostName;                     //   return the fully qualified name
        }

        static string GetUtcTimeZoneOffset()
        {
            var diff = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Hours get a sign and two digits, and minutes are made positive: an offset of -3:30
            // gives "UTC-03:30", and zero gives "UTC+00:00".
            return string.Format("UTC{0:+00;-00}:{1:00}", diff.Hours, Math.Abs(diff.Minutes));
        }

        static string GetAccountOfWindowsService(string serviceName)
        {
            // Backslashes and quotes are escaped so the name stays a single WQL string literal.
            var escapedName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var query = new SelectQuery(string.Format("SELECT StartName FROM Win32_Service WHERE Name = '{0}'", escapedName));
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (var managementObject in searcher.Get())
                {
                    // Returns the StartName of the first matching service; if nothing matches, the
                    // method returns an empty string.
                    return managementObject["StartName"].ToString();
                }
            }
            return string.Empty;
        }
    }
}
