/*
 * Records the stack trace at entry and at exit for each caller-chosen Guid, in one static
 * dictionary whose updates are guarded by a lock. TraceEnter must come first for an id. A second
 * enter for the same id throws, and so does a leave without an enter; each exception carries the
 * stack trace just taken. This class never removes entries; ThreadStackTrace exposes the
 * dictionary for inspection.
 */
using System;
using System.Collections.Generic;

namespace Sellano.Common
{
    public static class TraceInOut
    {
        private static readonly Dictionary<Guid, Tuple<StackTracePoint, StackTracePoint>> threadStackTrace = new Dictionary<Guid, Tuple<StackTracePoint, StackTracePoint>>(); 

        public static IDictionary<Guid, Tuple<StackTracePoint, StackTracePoint>> ThreadStackTrace
        {
            get { return threadStackTrace; }
        }

        public static void TraceEnter(Guid id)
        {
            var st = new StackTracePoint(2, true);
            var item = new Tuple<StackTracePoint, StackTracePoint>(st, null);
            lock (threadStackTrace)
            {
                if (threadStackTrace.ContainsKey(id) == false)
                {
                    threadStackTrace.Add(id, item);
                    return;
                }
            }

            throw new Exception("Duplicate enter.\n" + st);
        }

        public static void TraceLeave(Guid id)
        {
            var stLeave = new StackTracePoint(2, true);
            Tuple<StackTracePoint, StackTracePoint> item;
            lock (threadStackTrace)
            {
                if (threadStackTrace.TryGetValue(id, out item))
                {
                    // A repeated leave replaces the earlier leave trace, while the entry trace is
                    // kept.
                    threadStackTrace[id] = new Tuple<StackTracePoint, StackTracePoint>(item.Item1, stLeave);
                    return;
                }
            }

            throw new Exception("Leave without enter.\n" + stLeave);
        }
    }
}
