/*
 * Reads and writes settings in the appSettings section of a configuration file opened through
 * ConfigurationManager. Plain values use Get and Set. Passwords, the SNMP values and the stored
 * address go through GetSecret and SetSecret, which store LocalEncryptor ciphertext that only
 * decrypts on the machine that wrote it. Setters change only the in-memory configuration, and Save
 * writes it to the file. ConfigEventArgs carries an R2Config as event data.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Sellano.Common
{

    public class ConfigEventArgs : EventArgs
    {
        public ConfigEventArgs(R2Config config)
        {
            Config = config;
        }

        public R2Config Config { get; private set; }
    }

    public class R2Config
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        protected readonly System.Configuration.Configuration _cfg;
        protected readonly ExeConfigurationFileMap _fileMap = new ExeConfigurationFileMap();

        private const string KeyServerUrl = "server.url";
        private const string KeyServerUsername = "server.username";
        private const string KeyServerPassword = "server.password";

        private const string KeyProxyServer = "proxy.server";
        private const string KeyProxyPort = "proxy.port";
        private const string KeyProxyUsername = "proxy.username";
        private const string KeyProxyPassword = "proxy.password";

        private const string KeySnmpVersion = "snmp.version";
        private const string KeySnmpCommunity = "snmp.community";
        private const string KeySnmpUser = "snmp.user";
        private const string KeySnmpPassword = "snmp.password";

        private const string KeyMacAddress = "address";


        public R2Config(string configFile)
        {
            _fileMap.ExeConfigFilename = configFile;
            // HasFile reports whether the mapped file existed when it was opened.
            _cfg = ConfigurationManager.OpenMappedExeConfiguration(_fileMap, ConfigurationUserLevel.None);
        }

        public bool HasFile()
        {
            return _cfg.HasFile;
        }

        public string PersistentFile
        {
            get { return _fileMap.ExeConfigFilename; }
        }

        public void Save()
        {
            // Full writes every property, not just the changed ones.
            _cfg.Save(ConfigurationSaveMode.Full);
        }

        public void ApplyProxySettings()
        {
            // Reads the current stored values at call time, decrypting the password.
            ProxyUtility.SetProxy(ProxyServer, ProxyPort, true,ProxyUsername,ProxyPassword);
        }

        public void ApplyProxyCredential()
        {
            ProxyUtility.SetCredential(ProxyUsername, ProxyPassword);
        }

        /// <summary>
        /// Server URL e.g. http://localhost:8080/vsmaster
        /// </summary>
        public string ServerUrl
        {
            // The built-in default applies only when the key is absent; a stored empty string is
            // returned as is.
            get { return Get(KeyServerUrl) ?? "https://apps.example"; }
            set { Set(KeyServerUrl, value); }
        }

        /// <summary>
        /// Server login username
        /// </summary>
        public string ServerUsername
        {
            get { return Get(KeyServerUsername); }
            set { Set(KeyServerUsername,value); }
        }
        /// <summary>
        /// Server login password
        /// </summary>
        public string ServerPassword
        {
            // Returned decrypted; null if unset, empty or not decryptable on this machine.
            get { return GetSecret(KeyServerPassword); }
            set { SetSecret(KeyServerPassword, value); }
        }

        /// <summary>
        /// E.g. 10.0.0.10
        /// </summary>
        public string ProxyServer
        {
            get { return Get(KeyProxyServer); }
            set { Set(KeyProxyServer, value); }
        }

        /// <summary>
        /// Port of the proxy server
        /// </summary>
        public string ProxyPort
        {
            // Stored and returned as text; nothing here checks that it is numeric.
            get { return Get(KeyProxyPort); }
            set { Set(KeyProxyPort, value); }
        }

        public string ProxyUsername
        {
            get { return Get(KeyProxyUsername); }
            set { Set(KeyProxyUsername, value); }
        }

        public string ProxyPassword
        {
            get { return GetSecret(KeyProxyPassword); }
            set { SetSecret(KeyProxyPassword, value); }
        }

        public string SnmpVersion
        {
            // The SNMP settings, version included, are all stored encrypted.
            get { return GetSecret(KeySnmpVersion); }
            set { SetSecret(KeySnmpVersion, value); }
        }

        public string SnmpCommunity
        {
            get { return GetSecret(KeySnmpCommunity); }
            set { SetSecret(KeySnmpCommunity, value); }
        }

        public string SnmpUser
        {
            get { return GetSecret(KeySnmpUser); }
            set { SetSecret(KeySnmpUser,value); }
        }

        public string SnmpPassword
        {
            get { return GetSecret(KeySnmpPassword); }
            set { SetSecret(KeySnmpPassword, value); }
        }

        public void UnsetProxy()
        {
            UnSet(KeyProxyServer);
            UnSet(KeyProxyPort);
            // Clearing the proxy also clears its username and password.
            UnsetProxyAuthentication();
        }

        public void UnsetProxyAuthentication()
        {
            UnSet(KeyProxyUsername);
            UnSet(KeyProxyPassword);
        }

        public string MacAddress
        {
            get
            {
                // On first read the address is taken from FeatureManager and stored encrypted, in
                // memory only until Save. An empty address encrypts to null, so no ciphertext is
                // stored for it.
                string address = GetSecret(KeyMacAddress);
                if (address == null)
                {
                    address = FeatureManager.NetworkMacAddress;
                    SetSecret(KeyMacAddress, address);
                }
                return address;
            }
            set { SetSecret(KeyMacAddress,value); }
        }

        protected void SetSecret(string key, string value)
        {
            // A null or empty value encrypts to null, which Set then stores for the key.
            string cval = LocalEncryptor.Encrypt(value);
            Set(key, cval);
        }

        protected string GetSecret(string key)
        {
            string cval = Get(key);
            // Missing and empty entries both read as null.
            if (String.IsNullOrEmpty(cval))
            {
                return null;
            }
            try
            {
                string pval = LocalEncryptor.Decrypt(cval);
                return pval;
            }
            catch (Exception e)
            {
                // A value copied from another machine, or edited by hand, fails here and reads as
                // null instead of throwing.
                Logger.Error(e, "Decryption error");
                return null;
            }
        }

        protected void Set(string key, string value)
        {
            KeyValueConfigurationCollection settings = _cfg.AppSettings.Settings;
            // Adds a new key or updates an existing one in place, so each key holds one value.
            if (!settings.AllKeys.Contains(key))
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
        }

        protected string Get(string key)
        {
            KeyValueConfigurationCollection settings = _cfg.AppSettings.Settings;
            KeyValueConfigurationElement element = settings[key];
            if (element != null)
                return element.Value;
            return null;
        }

        protected void UnSet(string key)
        {
            KeyValueConfigurationCollection settings = _cfg.AppSettings.Settings;
            // Removing a key that is not present is skipped.
            if (settings.AllKeys.Contains(key))
            {
                settings.Remove(key);
            }
        }
    }
}
