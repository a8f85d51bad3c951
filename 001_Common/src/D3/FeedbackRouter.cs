/*
 * Holds a list of distinct filter patterns and tests single lines of input against one pattern
 * through RegexUtil.Match. RegisterDataRouting adds a pattern only if no equal string is listed
 * yet. Other classes in the assembly read the list directly and call FeedbackRouterMatch for each
 * pattern in turn.
 */
using System;
using System.Collections;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class FeedbackRouter
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        internal ArrayList routingMatchList;

        public FeedbackRouter()
        {
            logger.Trace("FeedbackRouter starting...");
            routingMatchList = new ArrayList();
        }

        public void RegisterDataRouting(string filterStr)
        {
            logger.Trace("{0} started. Parameters: filterStr: ({1})", LogHelper.LogMethod("RegisterDataRouting"), filterStr);

            // The duplicate check is an ordinal, case-sensitive string comparison, so "OK" and
            // "ok" are both kept.
            foreach(string item in routingMatchList)
            {
                if (item.Equals(filterStr))
                    return;
            }
            routingMatchList.Add(filterStr);
        }

        internal Boolean FeedbackRouterMatch(string input, string match)
        {
            logger.Trace("{0} started. Parameters: input: ({1}), match: ({2})", LogHelper.LogMethod("FeedbackRouterMatch"), input, match);

            string[] mc;
            string line;
            // Only the boolean result is used; the captures and the matched line are discarded.
            var mr = RegexUtil.Match(input, match, out mc, out line);

            return mr;
        }
    }
}
