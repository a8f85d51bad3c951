namespace Sellano.Codec
{
    using System.Collections.Generic;

    /// <summary>
    /// The route to a far end: its alias, its address and the hops on the way
    /// </summary>
    public class Traceroute
    {
        public string TargetAlias { get; set; }

        public string TargetIP { get; set; }

        /// <summary>
        /// Null until assigned; the class never creates the list.
        /// </summary>
        public List<Route> Routes { get; set; }
    }

    /// <summary>
    /// One hop of a traceroute, filled by the CallerTraceroute command's qualifiers
    /// </summary>
    public class Route
    {
        public int HopNumber;
        public string IpAddress;
        public double Latency;
    }
}
