/*
 * Tests string helpers, padding and trimming into a StringBuilder, whitespace removal, hash
 * combining, random strings, culture-dependent date names and time unit conversions, each by fixed
 * input and expected output.
 */
using System;
using System.Globalization;
using System.Text;
using BrineRio;
using BrineRio.TimeConversions;
using Xunit;

namespace BrineRio.Tests.Library
{
    public class StringAndUtilityTests
    {
        [Fact]
        public void StringHelpers()
        {
            // A string of one space counts as whitespace here, but not as empty on the next line.
            Assert.True(new[] { "a", " " }.IsAnyNullOrWhiteSpace());
            Assert.False(Utilities.IsAnyNullOrEmpty("a", " "));
            Assert.True(Utilities.IsAnyNullOrEmpty("a", ""));
            // A null array gives false, not an exception.
            Assert.False(((string[])null).IsAnyNullOrEmpty());
            Assert.Equal(Access.Write, "Write".ToEnum<Access>());
            // Enum parsing is case-sensitive and returns null on no match.
            Assert.Null("write".ToEnum<Access>());
            Assert.Equal("Hello World", "HELLO wORLD".ToTitleCase());
            // Scheme, host and port are kept; path and query are dropped.
            Assert.Equal("https://example.org:8080", new Uri("https://example.org:8080/a/b?c").GetBaseURL());
        }

        [Fact]
        public void ShortStringIsAtMostTheLength()
        {
            // For length 5 the result is two characters plus "...".
            Assert.Equal("ab...", "abcdefgh".ToShortString(5));
            Assert.Equal("abcde", "abcde".ToShortString(5));
            // When the length is below the ellipsis length, only dots are returned.
            Assert.Equal("..", "abcdefgh".ToShortString(2));
            Assert.Null(((string)null).ToShortString(5));
        }

        [Fact]
        public void AppendPadLeftPadsOrChops()
        {
            var sb = new StringBuilder();
            sb.AppendPadLeft(" ab ", 4, null);
            sb.AppendPadLeft("abcdef", 3, true);
            sb.AppendPadLeft("abcdef", 3, false);
            // The first call trims " ab " and pads it to "  ab"; the two calls with true and false
            // together add "abcdef".
            Assert.Equal("  ababcdef", sb.ToString());
            // With null for the last argument an over-long value throws instead of being cut.
            Assert.Throws<ApplicationException>(() => sb.AppendPadLeft("abcdef", 3, null));
        }

        [Fact]
        public void RemoveWhitespaceDropsTabRunsAndSpaceBetweenTags()
        {
            Assert.Equal("ab", "a\t\t\tb".RemoveWhitespace());
            // A single tab is kept; only runs of tabs are removed.
            Assert.Equal("a\tb", "a\tb".RemoveWhitespace());
            Assert.Equal("<a><b>", "<a>   <b>".RemoveWhitespace());
        }

        [Fact]
        public void UtilitiesCombineHashesAndMakeRandomStrings()
        {
            Assert.Equal(35, Utilities.CombineHashCodes(1, 2));
            // Three values fold from the right: the last two are combined first, then the first
            // value.
            Assert.Equal(Utilities.CombineHashCodes(Utilities.CombineHashCodes(2, 3), 1), Utilities.CombineHashCodes(1, 2, 3));
            Assert.Equal(0, Utilities.CombineHashCodes());
            // Eleven lowercase letters or digits.
            Assert.Matches("^[a-z0-9]{11}$", Utilities.RandomString());
            Assert.True(Compatibility.IsNullOrWhiteSpace(" "));
            Assert.True(Compatibility.HasFlag(Access.Read | Access.Write, Access.Write));
            Assert.False(ExtendedEnvironment.ExeStartedFromDesigner);
        }

        [Fact]
        public void DateTimeNamesFollowTheCulture()
        {
            var date = new DateTime(2024, 3, 5);
            var fr = CultureInfo.GetCultureInfo("fr-FR");
            // French day and month names come back lowercase.
            Assert.Equal("mardi", date.GetDayName(fr));
            Assert.Equal("mars", date.GetMonthName(fr));
            Assert.Equal("Tue", date.GetAbbreviatedDayName(CultureInfo.InvariantCulture));
            Assert.Equal("Mar", date.GetAbbreviatedMonthName(CultureInfo.InvariantCulture));
            Assert.Throws<ArgumentNullException>(() => date.GetDayName(null));
        }

        [Fact]
        public void TimeConversions()
        {
            Assert.Equal(1.5, 90.ConvertSecondsToMinutes(null));
            Assert.Equal(1.5, 5400.ConvertSecondsToHours(null));
            // 20 minutes is 0.333… hours, rounded to two decimals as 0.33; null on the lines above
            // leaves 1.5 as is.
            Assert.Equal(0.33, 20.ConvertMinutesToHours(2));
        }
    }
}
