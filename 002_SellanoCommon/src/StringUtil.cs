using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sellano.Common
{
    public class StringUtil
    {
        /// <summary>
        /// Hides the values matched by a regex, for example the password of a connection string that is logged.
        /// With three or more groups the first and the last groups are kept and those between are hidden,
        /// else the whole match is hidden.
        /// </summary>
        public static string CensorValue(string text, string regex)
        {
            // Null or empty text is returned unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Groups.Count also counts the whole match, so 4 means three capture groups. Example:
            // "(Password=)([^;]*)(;)" turns "Password=abc;" into "Password=*****;".
            return Regex.Replace(text, regex, m => m.Groups.Count >= 4
                ? m.Groups[1].Value + "*****" + m.Groups[m.Groups.Count - 1].Value
                : "*****");
        }
    }

    public class RegexUtil
    {
        /// <summary>
        /// Matches input against a pattern.
        /// </summary>
        /// <param name="groups">the values of the pattern's groups, without the whole match</param>
        /// <param name="match">the matched text</param>
        /// <returns>true when the pattern matches</returns>
        public static bool Match(string input, string pattern, out string[] groups, out string match)
        {
            // groups is never null, so callers can read its length even on failure.
            groups = new string[0];
            match = null;
            if (input == null || pattern == null)
            {
                return false;
            }
            Match m = Regex.Match(input, pattern);
            if (!m.Success)
            {
                return false;
            }
            // Group 0, the whole match, is left out; a group that took no part in the match gives
            // "".
            groups = new string[m.Groups.Count - 1];
            for (int i = 1; i < m.Groups.Count; i++)
            {
                groups[i - 1] = m.Groups[i].Value;
            }
            match = m.Value;
            return true;
        }
    }

    public static class DictionaryExtensions
    {
        public static string SafeGetValueOrDefault(this Dictionary<string, string> dictionary, string key)
        {
            return SafeGetValueOrDefault(dictionary, key, null);
        }

        /// <summary>
        /// The value of a key, or the default when the dictionary is null or has no such key
        /// </summary>
        public static string SafeGetValueOrDefault(this Dictionary<string, string> dictionary, string key, string defaultValue)
        {
            string value;
            // A null key gives the default instead of the exception TryGetValue would throw.
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value))
            {
                return defaultValue;
            }
            return value;
        }
    }
}
