/*
 * Reversibly scrambles strings by XOR-ing each character with two repeating masks, one from the
 * key and one from the fixed salt, and then Base64-encoding the UTF-8 result. Encrypt puts "v", a
 * random run of digits and "sellano" in front of the text before transforming it. Decrypt undoes
 * the transform and strips that prefix with Pattern. XOR is its own inverse, so one Transform
 * serves both directions. Decrypt returns its input unchanged when decoding throws or when nothing
 * is left after stripping the prefix.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sellano.Common
{
    internal class SimpleCipher : PwdCipher
    {
        private const string Pattern = @"^v\d+sellano(.*)$";

        private readonly char[] _mask;

        private readonly char[] _salt = "SALT_PLACEHOLDER_VALUE".ToCharArray();

        public SimpleCipher(string key)
        {
            // A null or empty key becomes a fixed default. A key shorter than eight characters is
            // padded to exactly eight, so "abc" becomes "abcjustf". Longer keys are used whole.
            if (string.IsNullOrEmpty(key))
            {
                key = "justfillwithsomething";
            }
            else if (key.Length < 8)
            {
                key = (key + "justfill").Substring(0, 8);
            }

            _mask = key.ToCharArray();
            // Sorting means keys made of the same characters in any order give the same mask, for
            // example "secret99" and "99secret". The 0x1F mask keeps only the low five bits, so
            // each mask value is 0 to 31.
            Array.Sort(_mask);
            for (var i = 0; i < _mask.Length; i++)
            {
                _mask[i] = (char)(_mask[i] & 0x1F);
            }

            for (var i = 0; i < _salt.Length; i++)
            {
                _salt[i] = (char)(_salt[i] & 0x1F);
            }
        }

        private static readonly Random Random = new Random();

        private static string GetRandomNumberString()
        {
            // Appends 3 to 5 numbers, each 0 to 18, so the digit run varies in length; the \d+ in
            // Pattern accepts any length.
            var count = 3 + Random.Next(3);
            var sb = new StringBuilder(50);
            for (var i = 0; i < count; i++)
            {
                sb.Append(Random.Next(19));
            }

            return sb.ToString();
        }

        public override string Encrypt(string text)
        {
            if (text == null)
            {
                return null;
            }

            var ciphered = Transform(string.Format("v{0}sellano{1}", GetRandomNumberString(), text));
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(ciphered));
            }
            catch (Exception)
            {
                return text;
            }
        }

        public override string Decrypt(string text)
        {
            if (text == null)
            {
                return null;
            }

            try
            {
                var bytes = Convert.FromBase64String(text);
                var str = Encoding.UTF8.GetString(bytes);
                var ciphered = Transform(str);
                var plain = Regex.Replace(ciphered, Pattern, "$1");
                return plain.Length == 0 ? text : plain;
            }
            catch (Exception)
            {
                return text;
            }
        }

        private string Transform(string text)
        {
            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                // The key mask and the salt repeat independently, each indexed by the position
                // modulo its own length.
                chars[i] = (char)(chars[i] ^ _mask[(i % _mask.Length)] ^ _salt[(i % _salt.Length)]);
            }

            return new string(chars);
        }
    }
}
