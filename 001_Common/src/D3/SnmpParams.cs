namespace Sellano.Codec.D3
{
    /// <summary>
    /// SNMP settings of a codec: whether SNMP may be used, the version (v1 or v2c) and the read community
    /// </summary>
    public struct SnmpParams
    {
        public bool snmpEnabled;
        public string version;
        public string community;

        /// <summary>
        /// Returns only the version; the community string is left out of the text.
        /// </summary>
        public override string ToString()
        {
            return version;
        }
    }
}
