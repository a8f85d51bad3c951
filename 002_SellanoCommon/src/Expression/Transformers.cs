using System;
using System.Globalization;

namespace Sellano.Common.Expression
{
    /// <summary>
    /// Applies the date time transform d(fmt) of a macro expression to a DateTime value
    /// </summary>
    public class DateTimeTransformer
    {
        /// <summary>
        /// d(fmt) formats the value with the custom format fmt; d() or d(/) gives the short date.
        /// Other transforms are applied to the value's text.
        /// </summary>
        public static string Tranform(string transform, DateTime value)
        {
            string format = transform.Trim();
            // Anything other than d(...) goes to StringTransformer, using the value's
            // invariant-culture text.
            if (!format.StartsWith("d(") || !format.EndsWith(")"))
            {
                return StringTransformer.Tranform(transform, value.ToString(CultureInfo.InvariantCulture));
            }
            // The "d(" and ")" are stripped, so "d(yyyy-MM)" gives "yyyy-MM".
            format = format.Substring(2, format.Length - 3);
            if (format.Length == 0 || format == "/")
            {
                return value.ToString("d", CultureInfo.InvariantCulture);
            }
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Applies the transform of a macro or xpath expression to a text value:
    /// d(fmt) date time, short integer, f.N float with N decimals, u upper case
    /// </summary>
    public class StringTransformer
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static string Tranform(string transform, string value)
        {
            string t = transform.Trim();
            if (t.StartsWith("d(") && t.EndsWith(")"))
            {
                // The text must parse as an invariant-culture date, or a FormatException is
                // thrown.
                return DateTimeTransformer.Tranform(t, DateTime.Parse(value, CultureInfo.InvariantCulture));
            }
            if (t == "short")
            {
                // Convert.ToInt16 rounds half to even, so "2.5" gives "2". Values outside
                // -32768..32767 throw an OverflowException.
                return Convert.ToInt16(double.Parse(value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
            }
            if (t.StartsWith("f."))
            {
                // "f.2" applied to "3.14159" gives "3.14".
                return double.Parse(value, CultureInfo.InvariantCulture).ToString("F" + t.Substring(2), CultureInfo.InvariantCulture);
            }
            if (t == "u")
            {
                return value.ToUpperInvariant();
            }
            // An unknown transform returns the value unchanged.
            Logger.Warn("Unknown transform '{0}' ignored. {1}", transform, LogHelper.LogLine());
            return value;
        }
    }
}
