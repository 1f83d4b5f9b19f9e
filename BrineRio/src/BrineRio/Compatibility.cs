using System;

namespace BrineRio
{
    /// <summary>
    /// This class provides compatibility with older versions of .NET Framework.
    /// </summary>
    public static class Compatibility
    {
        /// <summary>
        /// Compatible with <see cref="String.IsNullOrWhiteSpace(String)"/> method of .net framework 4.0.
        /// </summary>
        /// <param name="str">The str</param>
        /// <returns>true if string is null, empty or consists only of white-space characters; otherwise false.</returns>
        public static bool IsNullOrWhiteSpace(string str)
        {
            // Delegates straight to the framework method, so both give the same result for every
            // input.
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Compatible with <see cref="Enum.HasFlag"/> method of .net framework 4.0.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="flag">The flag.</param>
        /// <returns></returns>
        public static bool HasFlag(Enum source, Enum flag)
        {
            // Called as an instance method, so a null source throws. A flag of a different enum
            // type throws ArgumentException.
            return source.HasFlag(flag);
        }
    }
}
