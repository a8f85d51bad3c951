/*
 * Turns a text value into a boolean by exact, case-sensitive comparison with the configured true
 * and false texts, defaulting to "true" and "false", and throws for any text matching neither.
 */
using System;
using Sellano.Common;

namespace Sellano.Codec.D3
{
	internal class BooleanConverter
	{
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
		readonly string _txt4True;
		readonly string _txt4False;

		public BooleanConverter()
		{
			this._txt4True = "true";
			this._txt4False = "false";
		}

		public BooleanConverter(string trueText, string falseText)
		{
			this._txt4True = trueText;
			this._txt4False = falseText;
		}

		public object Convert(string input)
		{
            logger.Trace("BooleanConverter. {0} started. Parameters: "
                                     + "input: ({1})",
                                     LogHelper.LogMethod(),
                                     input);

			if (input == this._txt4True) {
				return true;
			}

			// When the false text is null, every input other than the true text yields false, so
			// no exception is raised.
			if (this._txt4False == null || input == this._txt4False) {
				return false;
			}

			throw new Exception ("Unable to handle value " + input);
		}
	}
}
