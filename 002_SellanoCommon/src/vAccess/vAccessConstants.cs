namespace Sellano.Common.vAccess
{
    /// <summary>
    /// Compound values are a prefix plus a status; StatusCall + "ringing" gives StatusCallRinging.
    /// </summary>
    public class EventMessage
    {
        /* message: sender */
        public const string Prompt = "prompt:"; // :{reason} message within a session, e.g. confirm kicking off Reject
        /// <summary>
        /// Full prompt value, made of Prompt plus the reason "agentpresencechanged".
        /// </summary>
        public const string PromptAgentPresence = "prompt:agentpresencechanged"; // agent triggered a call status change
        public const string PromptBindableAddressPresence = "prompt:bindableaddresspresencechanged"; // either agent or participant triggered a call status change

        /* message: agent */
        public const string StatusPresence = "presence:"; // + status?
        public const string StatusPresenceNotAvailable = "presence:notavailable";
        public const string StatusPresenceAvailable = "presence:available";
        public const string StatusPresenceInCall = "presence:incall";

        /* message: agent */
        public const string StatusCall = "call:"; // + status
        public const string StatusCallRinging = "call:ringing";
        public const string StatusCallAborted = "call:aborted"; // + reason
        public const string StatusCallEstablished = "call:established"; // participant accepted call

        /* message: agent */
        public const string StatusBind = "bind:"; // + status : to bind or to unbind
        public const string StatusBindBinding = "bind:binding"; // + status
        public const string StatusBindUnbinding = "bind:unbinding"; // + status

        /* message: agent */
        public const string StatusAdd = "add:"; // + status, ... add call or address
        /// <summary>
        /// These end in ':'; appending PrefixAddAgent gives "add:ringing:agent:".
        /// </summary>
        public const string StatusAddRinging = "add:ringing:"; // + status
        public const string StatusAddAborted = "add:aborted:"; // + status
        public const string StatusAddEstablished = "add:established:"; // + status
        public const string PrefixAddAgent = "agent:"; // + status since this is currently favor communication going back to agent (ClickToConference)
        public const string PrefixAddAddress = "address:"; // + status

        /* message: the call bot */
        public const string StatusInstantMsg = "im:"; // to send message/content
        public const string PrefixImMessage = ":msg:";

        /* message: any */
        public const string Snapshot = "snapshot";
        public const string Die = "die";
    }
}
