/*
 * Reads and writes "key=value;key=value;" strings. DecomposeData splits such a string into a
 * dictionary and turns "%3B" back into ";". ComposeData writes a dictionary out, escaping ";" in
 * values so it cannot split an entry. MergeData folds new entries into an existing string
 * textually: entries already present are skipped, unknown keys are appended, and known keys have
 * their value replaced in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Sellano.Common
{
    public class StringDataUtil
    {
        private const char Delim = '=';
        private static readonly char[] Semicolon = new[] { ';' };
        private static readonly char[] SemicolonAndNewline = new[] { ';', '\n' };
        private const string EscSemicolon = "%3B";
        private const string KeyStart = @"(?<=^|;\s*)";

        public static IDictionary<string, string> DecomposeData(string data)
        {
            return DecomposeData(data, false);
        }

        public static IDictionary<string, string> DecomposeData(string data, bool treatNewLineAsDelim)
        {
            var res = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(data))
            {
                return res;
            }

            // Empty pieces are dropped, so ";;a=1;" gives one entry. Pieces with no '=', or with
            // '=' first (an empty key), are ignored. Only the first '=' splits a piece, so "a=b=c"
            // gives key "a" and value "b=c". A repeated key keeps its last value.
            var parsed = data.Split(treatNewLineAsDelim ? SemicolonAndNewline : Semicolon, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in parsed)
            {
                var delim = line.IndexOf(Delim);
                if (delim <= 0)
                {
                    continue;
                }

                res[line.Substring(0, delim).Trim()] = UnescapeData(line.Substring(delim + 1).Trim());
            }

            return res;
        }

        public static string ComposeData(IDictionary<string, string> hash)
        {
            // An empty dictionary gives null rather than "". Keys are written unescaped. A null
            // value is written as "a=;", which DecomposeData reads back as an empty string.
            if (hash.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (var key in hash.Keys)
            {
                sb.Append(key).Append("=").Append(EscapeData(hash[key])).Append(";");
            }

            return sb.ToString();
        }

        private static string EscapeData(string data)
        {
            if (string.IsNullOrEmpty(data) || data.Contains(";") == false)
            {
                return data;
            }

            return data.Replace(";", EscSemicolon);
        }

        private static string UnescapeData(string data)
        {
            if (string.IsNullOrEmpty(data) || data.Contains(EscSemicolon) == false)
            {
                return data;
            }

            return data.Replace(EscSemicolon, ";");
        }

        public static string MergeData(string existing, string newData)
        {
            if (string.IsNullOrEmpty(newData))
            {
                return existing;
            }

            if (string.IsNullOrEmpty(existing))
            {
                return newData;
            }

            // New data is split on ';' only, even where existing data came from newline-separated
            // text.
            var parsedNewData = newData.Split(Semicolon, StringSplitOptions.RemoveEmptyEntries);
            foreach (var data in parsedNewData)
            {
                // An entry already present verbatim, such as "a=1;" in "x=2;a=1;", is left as it
                // is.
                var segment = data + ";";
                // a key starts the data or follows a ';', so that "a=" does not stand for "ba="
                if (Regex.IsMatch(existing, KeyStart + Regex.Escape(segment)))
                {
                    continue;
                }

                var delim = data.IndexOf(Delim);
                if (delim < 0)
                {
                    continue;
                }

                // The key keeps its '=', so "a=" cannot match inside "ab=".
                var key = data.Substring(0, delim + 1);
                // For a known key, the Replace below rewrites from the key to its first following
                // ';' (lazy match). For example, existing "a=1;b=2;" merged with "a=5" gives
                // "a=5;b=2;". The '$' is doubled so that it stays literal in the replacement.
                var exists = Regex.IsMatch(existing, KeyStart + Regex.Escape(key));
                if (exists == false)
                {
                    existing += segment;
                    continue;
                }

                // override value w/ new expression
                existing = Regex.Replace(existing, string.Format("{0}({1}.*?;)", KeyStart, Regex.Escape(key)), segment.Replace("$", "$$"));
            }

            return existing;
        }
    }
}
