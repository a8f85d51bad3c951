namespace Sellano.Codec
{
    /// <summary>
    /// A participant of a bridge call; its text fields are merged when the codec reports the participant again
    /// </summary>
    public class CallParticipant
    {
        /// <summary>
        /// Both fields stay null until something assigns them.
        /// </summary>
        public string DisplayName;
        public string ParticipantType;
    }
}
