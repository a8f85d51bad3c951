/*
 * Holds one recent-call record with empty-string and -1 defaults and renders it as a single
 * bracketed key=value line for logs.
 */
using System;
using System.Text;
using NLog;
using Sellano.Common;

namespace Sellano.Codec
{
    public class RecentCallEntry
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
      

        public string DisplayName = "";
        public string Number = "";
        public string CallRate = "";          //Speed
        public string Duration = "";
        public DateTime StartTime = DateTime.MinValue;
        public string Direction = "";
        public string Protocol = "";        //To be one of these: H.323, SIP, BFCP, H.239, ISDN, LYNC, FILESHARE, RTMP, (other protocols?)
        public CallEntryType CallType = CallEntryType.VideoCall;
        /// <summary>
        /// No default, so it starts at 0.
        /// </summary>
        public int CallFlags;
        public int CallId = -1;

        /// <summary>
        /// Fields appear in a fixed order, each followed by a comma except CallFlags, which closes
        /// the bracket; a default entry yields
        /// "RecentCallEntry[CallId=-1,DisplayName=,Number=,...,CallType=VideoCall,CallFlags=0]".
        /// StartTime is formatted by the current culture, and an unset one prints
        /// DateTime.MinValue.
        /// </summary>
        public string ToPrintString()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            var strBuf = new StringBuilder();
            strBuf.Append("RecentCallEntry[");
            strBuf.Append("CallId=").Append(CallId).Append(',');
            strBuf.Append("DisplayName=").Append(DisplayName).Append(',');
            strBuf.Append("Number=").Append(Number).Append(',');
            strBuf.Append("CallRate=").Append(CallRate).Append(',');
            strBuf.Append("StartTime=").Append(StartTime).Append(',');
            strBuf.Append("Duration=").Append(Duration).Append(',');
            strBuf.Append("Direction=").Append(Direction).Append(',');
            strBuf.Append("Protocol=").Append(Protocol).Append(',');
            strBuf.Append("CallType=").Append(CallType.ToString()).Append(',');
            strBuf.Append("CallFlags=").Append(CallFlags).Append(']');
            return strBuf.ToString();
        }

    }
}
