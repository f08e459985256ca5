/*
 * Provides string helpers: word capitalisation, a regex test for a standalone word, and random
 * letters, numbers and passwords. Every random value comes from NextSecure, which reads 4 bytes at
 * a time from one shared cryptographic generator and maps them into a half-open range. The public
 * random methods only choose ranges and join the results.
 */
using System;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace ExpressDriver.Helpers
{
    public static class StringUtil
    {
        /// <summary>
        /// Shared by every caller, so NextSecure locks on it around each read.
        /// </summary>
        private static readonly RandomNumberGenerator secureRandom = RandomNumberGenerator.Create();

        public static string ToTitleCase(string input)
        {
            string returnString = input;
            if (!string.IsNullOrEmpty(input) && !string.IsNullOrWhiteSpace(input))
            {
                // Uppercases a word character at the start or after whitespace and leaves the rest
                // as is, so "hELLO world" becomes "HELLO World".
                returnString = System.Text.RegularExpressions.Regex.Replace(input, @"(^\w)|(\s\w)", m => m.Value.ToUpper());
                return returnString;
            }
            return returnString;
        }

        public static bool ContainsToll(string tollWord, string input)
        {
            // tollWord is inserted as raw regex text and must not touch a word character or '.',
            // so "toll" matches in "a toll." but not in "tolls".
            string patten = @"(?:[^.\w]|^|^\W+)" + tollWord + @"(?:[^.\w]|\W(?=\W+|$)|$)";

            return System.Text.RegularExpressions.Regex.IsMatch(input, patten);
        }

        public static string RandomString(int size, bool lowerCase = false)
        {
            var builder = new StringBuilder(size);

            char offset = lowerCase ? 'a' : 'A';
            var lettersOffset = 26; // A...Z or a..z: length = 26 

            for (var i = 0; i < size; i++)
            {
                // The upper bound is exclusive, so offset plus 0 to 25 gives one of the 26
                // letters.
                var @char = (char)NextSecure(offset, offset + lettersOffset);
                builder.Append(@char);
            }

            return lowerCase ? builder.ToString().ToLower() : builder.ToString();
        }

        public static int RandomNumber(int min, int max)
        {
            return NextSecure(min, max);
        }

        public static string RandomPassword()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(RandomString(4, true));
            // Yields 1000 to 9998, always four digits, giving 4 lowercase, 4 digits, then 2
            // uppercase.
            builder.Append(RandomNumber(1000, 9999));
            builder.Append(RandomString(2));
            return builder.ToString();
        }

        public static string GenerateRandomString()
        {
            const string codeCircleCharacters = "abcdefghijklmnopqrstuvwxyz0123456789";
            const string specialCharacters = "!@#$%^&*~";
            var result = string.Empty;

            for (var i = 0; i < 6; i++)
            {
                var currCharacterIndex = NextSecure(0, codeCircleCharacters.Length);
                result += codeCircleCharacters.ElementAt(currCharacterIndex);
            }

            for (var i = 0; i < 2; i++)
            {
                var currCharacterIndex = NextSecure(0, specialCharacters.Length);
                result += specialCharacters.ElementAt(currCharacterIndex);
            }

            return result;
        }

        private static int NextSecure(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(minValue));
            }

            long range = (long)maxValue - minValue;
            // Equal bounds also return minValue instead of failing.
            if (range <= 1)
            {
                return minValue;
            }

            const ulong bound = 0x100000000UL;
            // Largest multiple of range within 2^32; rejecting values at or above it removes
            // modulo bias, e.g. range 36 rejects the top 4 values.
            ulong limit = bound - bound % (ulong)range;
            byte[] buffer = new byte[4];
            ulong value;
            do
            {
                lock (secureRandom)
                {
                    secureRandom.GetBytes(buffer);
                }
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);

            return (int)(minValue + (long)(value % (ulong)range));
        }
    }
}
