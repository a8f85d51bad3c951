/*
 * Splits each line of shell output between two destinations. Lines matching any registered
 * feedback pattern are raised through OnInput and kept out of the response buffer. Other non-empty
 * lines go only to the response buffer that ioRead and ioWriteSync wait on. It relies on the base
 * class's reader thread to call ProcessInput and on RegisterFeedbackSplit to fill the router's
 * pattern list.
 */
using System.IO;
using System.Linq;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    internal class SshCombinedChannel : SshChannel, ID3CodecIOInterface
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public SshCombinedChannel(string host, int port, string username, string password, string parentDescription = null)
            : base(host, port, username, password, parentDescription)
        {
            logger.Trace("SshCombinedChannel starting...");
            // Replaces the router created by the base constructor with a new empty one; patterns
            // are added later through RegisterFeedbackSplit.
            fbRouter = new FeedbackRouter();
        }

        #region virtual members

        public override void ProcessInput(string input)
        {
            logger.Trace("{0} started. Parameters: input: ({1})", LogHelper.LogMethod("ProcessInput"), input);

            if (OutputMode == DataOutputMode.Line)
            {
                string line = "";
                StringReader reader = new StringReader(input);

                while ((line = reader.ReadLine()) != null)
                {
                    // a line that any routing rule matches is feedback; any other line is response
                    if (fbRouter.routingMatchList.Cast<string>().Any(match => fbRouter.FeedbackRouterMatch(line, match)))
                    {
                        NotifyOnInput(line);
                    }
                    else if (!string.IsNullOrEmpty(line))
                    {
                        AppendLine(line);
                    }
                }
            }
            else
            {
                // Outside line mode no routing happens, and the whole chunk goes only to OnInput.
                NotifyOnInput(input);
            }
        }
        #endregion
    }
}
