/*
 * Trims leading and trailing white space from a response string.
 */
namespace Sellano.Codec.D3
{
    using System;
    using NLog;

    internal class D3StringTransformer : D3ResponseTransformer<string>
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public override string Transform(string response)
        {
            logger.Debug("QualifierTransform: {0}. {1}", response, Sellano.Common.LogHelper.LogLine());
            try
            {
                // A null response makes Trim throw; the exception is logged and null is returned.
                return response.Trim();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Transformation exception.");
                return null;
            }
        }
    }
}
