namespace Sellano.Codec
{
    /// <summary>
    /// A signal that a source connector can select
    /// </summary>
    public class CodecSourceConnectorSignal
    {
        /// <summary>
        /// Public fields with no defaults. SignalID starts at 0 and SignalString starts as null.
        /// </summary>
        public int SignalID;
        public string SignalString;
    }
}
