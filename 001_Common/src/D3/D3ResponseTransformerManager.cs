/*
 * Maps xpath keys to response transformers and converts a raw response through the transformer
 * registered for its key.
 */
namespace Sellano.Codec.D3
{
    using System.Collections.Generic;

    internal class D3ResponseTransformerManager
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        readonly Dictionary<string, IResponseTransformer> _translatorMap = new Dictionary<string, IResponseTransformer>();

        public object Translate(string xpath, string inputString)
        {
            logger.Trace("{0} started. Parameters: xpath: ({1}), inputString: ({2})", Sellano.Common.LogHelper.LogMethod(),
                xpath, inputString
                );
            if (inputString == null)
            {
                return null;
            }

            // A null input returns null before any lookup, and an unregistered xpath returns the
            // input string unchanged.
            if (!_translatorMap.ContainsKey(xpath))
            {
                return inputString;
            }

            return _translatorMap[xpath].ToObject(inputString);
        }

        public D3ResponseTransformerManager AddTransformer(string xpath, IResponseTransformer transformer)
        {
            logger.Trace("{0} started.", Sellano.Common.LogHelper.LogMethod());
            // Registering the same xpath again replaces its transformer; returning this allows
            // chained AddTransformer calls.
            _translatorMap[xpath] = transformer;
            return this;
        }
    }
}
