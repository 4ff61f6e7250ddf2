/*
 * String helpers for whitespace and HTML cleanup, picking a word, formatting byte sizes, a
 * comma-list round trip, removing control characters, casing, splitting on a last separator, and
 * hashing. The list methods escape commas with a shared token, and FastHashCode relies on
 * MurmurHash2Unsafe.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Vallenex.Core.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// Commas inside list elements are written as this token so that ListToCommaSeparatedString
        /// and CommaSeparatedStringToList round-trip. An element that already contains the literal
        /// token comes back with a comma in its place.
        /// </summary>
        private const string CommaSeparatorReplacement = "%COMMA%";

        public static string StringByRemovingWhiteSpaces(this string input)
        {
            // Every whitespace run, newlines included, becomes one space; leading and trailing
            // spaces are not trimmed.
            return Regex.Replace(input, @"\s+", " ");
        }

        public static string StringByStrippingHTML(this string input)
        {
            // Style and xml blocks are removed together with their content first, because the
            // generic tag pattern below would remove only the tags and leave the CSS or XML text
            // behind.
            input = Regex.Replace(input, @"<style>(.|\n)*?</style>", string.Empty);
            input = Regex.Replace(input, @"<xml>(.|\n)*?</xml>", string.Empty);
            input = Regex.Replace(input, @"<(.|\n)*?>", string.Empty);
            // Non-breaking space entities are deleted, not replaced by a space.
            input = Regex.Replace(input, @"&nbsp;", string.Empty);
            return Regex.Replace(input, @"\s+", " ");
        }

        /// <summary>
        /// Returns the first whitespace-separated word that has at least the given length. For
        /// example, "a bb cccc" with length 3 gives "cccc". If no word is long enough, defString is
        /// returned. A length of 0 or less returns "".
        /// </summary>
        public static string FirstWordOfLength(this string input, int length, string defString)
        {
            int counter = 0;
            string word = "";
            var words = input.Split();

            while (word.Length < length && counter < words.Length)
            {
                word = words[counter];
                counter++;
            }

            if (word.Length < length)
            {
                return defString;
            }

            return word;
        }

        /// <summary>
        /// Uses binary units: 1536 gives "1.50 KB" and 1023 gives "1023 BYTES". The decimal
        /// separator follows the current culture.
        /// </summary>
        public static string MemorySizeToString(long size)
        {
            var kb = (long)1024;
            var megabyte = kb * kb;
            var gigabyte = megabyte * kb;
            if (size >= gigabyte)
            {
                return string.Format("{0:0.00} GB", (double)size / gigabyte);
            }
            if (size >= megabyte)
            {
                return string.Format("{0:0.00} MB", (double)size / megabyte);
            }
            if (size >= kb)
            {
                return string.Format("{0:0.00} KB", (double)size / kb);
            }
            return string.Format("{0} BYTES", size);
        }

        public static List<string> CommaSeparatedStringToList(this string commaSeparatedString)
        {
            // Null gives an empty list, and empty entries are dropped, so ",a,,b" gives [a, b].
            // Spaces around elements are kept.
            var elements = commaSeparatedString == null ? new List<string>() : commaSeparatedString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i] = elements[i].Replace(CommaSeparatorReplacement, ",");
            }

            return elements;
        }

        public static string ListToCommaSeparatedString(this List<string> elements)
        {
            if (elements != null)
            {
                var elementsWithoutCommas = elements.Select(element =>
                {
                    return element.Replace(",", CommaSeparatorReplacement);
                }).ToList();

                return string.Join(",", elementsWithoutCommas);
            }

            // A null list gives null, not an empty string.
            return null;
        }

        /// <summary>
        /// Tab, CR and LF are the only control characters that CleanString keeps.
        /// </summary>
        private static bool AllowedControl(char c)
        {
            switch (c)
            {
                case '\r':
                case '\n':
                case '\t':
                    return true;
                default:
                    return false;
            }
        }

        public static string CleanString(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var sb = new StringBuilder(str.Length);
                // All other control characters, such as \0 or \b, are removed.
                foreach (char c in str.Where(c => !char.IsControl(c) || AllowedControl(c)))
                {
                    sb.Append(c);
                }
                return sb.ToString();
            }

            return str;
        }

        public static string ToTitleCase(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // The input is lower-cased first because ToTitleCase leaves all-uppercase words
                // unchanged; this way "HELLO WORLD" becomes "Hello World".
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
            }

            return str;
        }

        public static string ToVariableName(string str)
        {
            // For example, "first name" becomes "FirstName".
            return ToTitleCase(str).Replace(" ", string.Empty);
        }

        public static bool SplitOnLastToken(string str, char separator, out string firstPart, out string lastToken)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var lastIndex = str.LastIndexOf(separator);
                // The separator must be neither the first nor the last character. "a.b.c" gives
                // "a.b" and "c"; ".a", "a." or a string without the separator gives false with
                // both outputs empty.
                if (lastIndex > 0 && lastIndex < str.Length - 1)
                {
                    firstPart = str.Substring(0, lastIndex);
                    lastToken = str.Substring(lastIndex + 1);
                    return true;
                }
            }

            firstPart = lastToken = string.Empty;
            return false;
        }

        public static int FastHashCode(this string str)
        {
            //P.S This does not guarantee matching results on all machines and different builds of the lib
            var hasher = new MurmurHash2Unsafe();
            // Hashes the UTF-16 bytes with the default seed. The cast to int can make the result
            // negative, and an empty string hashes to 0.
            return (int)hasher.Hash(Encoding.Unicode.GetBytes(str));
        }

        /// <summary>
        /// Hashes the bytes in the system's default encoding, so the result for non-ASCII text can
        /// differ between machines.
        /// </summary>
        public static string ComputeMd5Hash(this string input)
        {
            // Create a new instance of the MD5 object.
            var md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            var data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            var sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (var i = 0; i < data.Length; i++)
            {
                // Each of the 16 hash bytes becomes two lowercase hex digits, giving a
                // 32-character result.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
