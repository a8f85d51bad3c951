/*
 * A stack trace that also records the local time it was captured, printed as "yyyy-MM-dd HH:mm:ss"
 * on its own line above the frames.
 */
using System;
using System.Diagnostics;

namespace Sellano.Common
{
    public class StackTracePoint: StackTrace
    {
        private const string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public DateTime Time {get; private set;}

        public StackTracePoint(int skipFrames, bool fNeedFileInfo)
            : base(skipFrames, fNeedFileInfo)
        {
            Time = DateTime.Now;
        }

        public override string ToString()
        {
            return Time.ToString(DefaultDateTimeFormat) + System.Environment.NewLine + base.ToString();
        }
    }
}
