using System.Linq;
using System.Data.Linq.Mapping;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace System
{
	/// <summary>
	/// Provides support methods for the String Extension methods.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Determines whether any string in the sequence is null, empty or white space
		/// </summary>
		/// <param name="source">The string source</param>
		/// <returns>Returns a boolean</returns>
		public static bool IsAnyNullOrWhiteSpace(this Collections.Generic.IEnumerable<string> source)
		{
			// A null sequence counts as having no blank items.
			if (source != null)
			{
				foreach (string item in source)
				{
					// Returns at the first blank item, so the rest of the sequence is not
					// enumerated.
					if (BrineRio.Compatibility.IsNullOrWhiteSpace(item))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether any string in the sequence is null or empty
		/// </summary>
		/// <param name="source">The string source</param>
		/// <returns>Returns a boolean</returns>
		public static bool IsAnyNullOrEmpty(this Collections.Generic.IEnumerable<string> source)
		{
			// A null sequence returns false, just as in IsAnyNullOrWhiteSpace.
			if (source != null)
			{
				foreach (string item in source)
				{
					if (String.IsNullOrEmpty(item))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Converts string into enum
		/// </summary>
		public static Nullable<T> ToEnum<T>(this string str) where T : struct
		{
			if (str == null) return null;

			// IsDefined matches exact member names only, so numeric text or a case mismatch gives
			// null.
			return (Enum.IsDefined(typeof(T), str) ?
				new Nullable<T>((T)Enum.Parse(typeof(T), str)) : null);
		}

		/// <summary>
		/// Converts string into title case according to current region
		/// </summary>
		/// <param name="str">The current string</param>
		/// <returns>The formatted string</returns>
		public static string ToTitleCase(this string str)
		{
			if (str == null) return null;

			// Lowering first makes words already in capitals come out title cased too, e.g. "HELLO
			// WORLD" becomes "Hello World".
			return Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
		}

		/// <summary>
		/// Converts supplied string into shorter string, with ..., .., or .
		/// if supplied length is equal to or less than 3.
		/// </summary>
		/// <param name="str">The string to shorten</param>
		/// <param name="length">Length of string needed</param>
		/// <returns>The short string</returns>
		public static string ToShortString(this string str, int length)
		{
			if (str == null) return null;

			// Lengths up to 3 return only dots, whatever the string holds.
			switch (length)
			{
				case 0:
					return "";
				case 1:
					return ".";
				case 2:
					return "..";
				case 3:
					return "...";
				default:
					// Longer strings keep length minus 3 characters and add three dots, so the result
					// is at most length long; e.g. "abcdefgh" at 5 gives "ab...". A negative length
					// reaches this branch and makes Substring throw.
					return (str.Length <= length ? str : str.Substring(0, length - 3) + "...");
			}
		}

		/// <summary>
		/// Appends the trimmed string, padded on the left to a fixed width.
		/// </summary>
		/// <param name="sb">The extended <see cref="Text.StringBuilder"/> type</param>
		/// <param name="StringToAppend">The string to append</param>
		/// <param name="TotalWidth">The fixed width of the appended text</param>
		/// <param name="ChopOffEnd">
		/// When set True will chop of excess from the end of the StringToAppend.
		/// When set false will chop of excess from the beginning of the StringToAppend.
		/// When set to null will throw an exception if the StringToAppend is longer than the TotalWidth.
		/// </param>
		public static void AppendPadLeft(this Text.StringBuilder sb, string StringToAppend, int TotalWidth, bool? ChopOffEnd)
		{
			// Trim the string since we are gonna padleft anyway
			StringToAppend = StringToAppend.Trim();

			// Width is measured after trimming, so surrounding whitespace never causes truncation.
			if (StringToAppend.Length > TotalWidth)
			{
				// A null ChopOffEnd means too-long text throws instead of being cut.
				if (!ChopOffEnd.HasValue)
					throw new ApplicationException("StringToAppend [" + StringToAppend + "] is longer than the Fixed Width of " + TotalWidth.ToString());
				else if (ChopOffEnd.Value)
					StringToAppend = StringToAppend.Substring(0, TotalWidth);
				else
					StringToAppend = StringToAppend.Substring(StringToAppend.Length - TotalWidth);
			}

			// The appended text is always exactly TotalWidth characters long.
			sb.Append(StringToAppend.PadLeft(TotalWidth));
		}

		/// <summary>
		/// Removes whitespace from the supplied text
		/// </summary>
		/// <param name="str">Text to modify</param>
		/// <returns>Returns a string with no whitespaces</returns>
		public static string RemoveWhitespace(this string str)
		{
			// Removes runs of tabs, whitespace between a closing and an opening angle bracket, and
			// whitespace runs that start at a newline.
			return System.Text.RegularExpressions.Regex.Replace(
				str, @"(?<=[\s\S])\t{2,}|(?<=[>])\s{2,}(?=[<])|(?<=[>])\s{2,11}(?=[<])|(?=[\n])\s{2,}",
				string.Empty);
		}
	}
}
