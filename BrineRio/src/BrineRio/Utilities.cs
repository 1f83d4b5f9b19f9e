using System;
using System.Linq;
using System.IO;

namespace BrineRio
{
    public static class Utilities
    {
        /// <summary>
        /// Combines hash codes for a set of fields.
        /// </summary>
        /// <param name="hashCodes">The has codes for all of the fields that will make up the new hash code.</param>
        /// <returns>A combined hash code.</returns>
        public static int CombineHashCodes(params int[] hashCodes)
        {
            if (hashCodes.Length > 2)
            {
                // Folds from the right: the combined tail is mixed with the first code, so order
                // changes the result.
                return CombineHashCodes(CombineHashCodes(hashCodes.Skip(1).ToArray()), hashCodes[0]);
            }
            else if (hashCodes.Length == 2)
            {
                // The shift and add bind tighter than XOR: (h0*33) ^ h1, e.g. 1,2 gives 35;
                // overflow wraps.
                return (hashCodes[0] << 5) + hashCodes[0] ^ hashCodes[1];
            }
            else if (hashCodes.Length == 1)
            {
                return hashCodes[0];
            }
            else
            {
                return 0;
            }
        }

        public static string RandomString()
        {
            // Removes the dot from the random file name, leaving 11 characters of letters and
            // digits.
            return Path.GetRandomFileName().Replace(".", "");
        }

        public static bool IsAnyNullOrWhiteSpace(params string[] strings)
        {
            return strings.IsAnyNullOrWhiteSpace();
        }

        public static bool IsAnyNullOrEmpty(params string[] strings)
        {
            return strings.IsAnyNullOrEmpty();
        }
    }
}
