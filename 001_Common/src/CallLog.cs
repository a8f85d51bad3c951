/*
 * Holds a list of recent call entries with separate placed, received and missed counters, offers
 * linear lookups by call id, and renders the whole log as one text block.
 */
using System.Collections.Generic;
using System.Text;

namespace Sellano.Codec
{
    public class CallLog
    {
        public List<RecentCallEntry> Calls = new List<RecentCallEntry>();

        public int NumPlaced;
        public int NumReceived;
        public int NumMissed;

        public RecentCallEntry FindCallEntry(int callId)
        {
            foreach (RecentCallEntry entry in Calls)
            {
                if (entry.CallId == callId)
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Same scan as FindCallEntry, but yields the position of the first match in Calls, or -1
        /// when no entry has that id.
        /// </summary>
        public int FindCallEntryIndex(int callId)
        {
            int i = 0;
            foreach (RecentCallEntry entry in Calls)
            {
                if (entry.CallId == callId)
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Each entry goes on its own tab-indented line, for example
        /// "CallLog[NumPlaced=2,NumReceived=0,NumMissed=1," then the entries, then "]".
        /// </summary>
        public string ToPrintString()
        {
            var strBuf = new StringBuilder();

            strBuf.Append("CallLog[");
            strBuf.Append("NumPlaced=").Append(NumPlaced).Append(',');
            strBuf.Append("NumReceived=").Append(NumReceived).Append(',');
            strBuf.Append("NumMissed=").Append(NumMissed).Append(',');

            foreach (RecentCallEntry entry in Calls)
            {
                strBuf.Append("\n\t").Append(entry.ToPrintString());
            }
            strBuf.Append("]");
            return strBuf.ToString();
        }
    }
}
