using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellano.Codec
{
    /// <summary>
    /// Manager of the endpoints.
    /// Access to the list of configured endpoints and managing their lifetime
    /// </summary>
    public static class EndpointsManager
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Map of all available addresses.
        /// Key: address alias; value: hostname of the associated endpoint
        /// </summary>
        internal static Dictionary<string, string> EndpointsAddressBook = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        /// <summary>
        /// Register
        /// </summary>
        public static void RegisterEndpointAddress(string hostname, IEnumerable<string> aliases)
        {
            // If aliases is null, the foreach throws NullReferenceException.
            foreach (string alias in aliases)
            {
                // Only null or empty aliases are skipped. A whitespace-only alias is stored.
                if (String.IsNullOrEmpty(alias))
                {
                    Logger.Warn("Detected attempt to add empty alias to our address book. Ignoring it. Hostname: {0}.", hostname);
                    continue;
                }

                // Keys compare case-insensitively, so "Room1" and "ROOM1" collide. The first
                // registration wins, and a later hostname is ignored even if it differs.
                if (!EndpointsAddressBook.ContainsKey(alias))
                {
                    Logger.Debug("Adding new alias address to our endpoints address book. Alias: {0}. Address: {1}.", alias, hostname);
                    EndpointsAddressBook.Add(alias, hostname);
                }
                else
                {
                    Logger.Warn("Detected attempt to add alias which is already present in our address book. Ignoring it. Alias: {0}. Hostname: {1}.", alias, hostname);
                }
            }
        }

        /// <summary>
        /// Removes endpoints address by hostname from the address book
        /// </summary>
        public static void UnregisterEndpointAddressByHostname(string hostname)
        {
            // The hostname match is case-sensitive, unlike the alias keys. ToList copies the keys
            // first because removing entries while enumerating the dictionary would throw
            // InvalidOperationException.
            var aliases = EndpointsAddressBook.Where(e => e.Value == hostname).Select(e => e.Key).ToList();
            foreach (string alias in aliases)
            {
                Logger.Debug("Removing alias address from our endpoints address book. Alias: {0}.", alias);
                EndpointsAddressBook.Remove(alias);
            }
        }
    }
}
