/*
 * Reports the physical address of the first network interface that has a non-empty one. The result
 * is cached in a static field, which the setter can also overwrite.
 */
using System;
using System.Net.NetworkInformation;


namespace Sellano.Common
{
    public class FeatureManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static string _networkMacAddress;

        public static string NetworkMacAddress
        {
            get
            {
                try
                {
                    // A cached value shorter than four characters, including the empty string, is
                    // ignored, and the interfaces are queried again.
                    if (_networkMacAddress != null && _networkMacAddress.Length >= 4)
                    {
                        return _networkMacAddress;
                    }
                    NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    if (netInterfaces != null)
                    {
                        foreach (NetworkInterface networkInterface in netInterfaces)
                        {
                            if (networkInterface.GetPhysicalAddress().ToString() != string.Empty)
                            {
                                _networkMacAddress = networkInterface.GetPhysicalAddress().ToString();
                                return _networkMacAddress;
                            }
                        }
                    }
                    // If no interface has an address, or the lookup throws and is logged, the
                    // result is "", which is not cached.
                    return "";
                }
                catch (Exception e)
                {
                    Logger.Error(e, "NetworkMacAddress() error.");
                    return "";
                }
            }
            // Overrides the lookup: a value of four or more characters is returned as is from then
            // on.
            set { _networkMacAddress = value; }
        }
    }
}
