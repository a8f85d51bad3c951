/*
 * Builds short tags that name the calling line number or member; the compiler fills both in at
 * each call site through caller-info attributes.
 */
using System.Runtime.CompilerServices;

namespace Sellano.Common
{
    public class LogHelper
    {
        public static string LogLine([CallerLineNumber] int line = 0)
        {
            return string.Format("line number: ({0})", line);
        }

        public static string LogMethod([CallerMemberName] string callingMethod = "")
        {
            return string.Format("method: ({0})", callingMethod);
        }
    }
}
