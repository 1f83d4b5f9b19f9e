using System;

namespace BrineRio.TimeConversions
{
	public static class TimeConversionExtensions
	{
		/// <summary>
		/// Convert seconds to minutes
		/// </summary>
		/// <typeparam name="T">Type of seconds</typeparam>
		/// <param name="seconds">Number of seconds to convert</param>
		/// <param name="Decimals">Number of decimal places</param>
		/// <returns>Minutes that have been converted from seconds.</returns>
		public static double ConvertSecondsToMinutes<T>(this T seconds, int? Decimals) where T : IConvertible
		{
			// Dividing by 60 turns seconds into minutes, e.g. 90 becomes 1.5; Decimals set to null
			// leaves the value unrounded.
			return RoundIfNeeded(seconds.ToDouble(null) / 60, Decimals);
		}

		public static double ConvertMinutesToHours<T>(this T minutes, int? Decimals) where T : IConvertible
		{
			return RoundIfNeeded(minutes.ToDouble(null) / 60, Decimals);
		}

		public static double ConvertSecondsToHours<T>(this T seconds, int? Decimals) where T : IConvertible
		{
			// Intermediate steps are not rounded, so only the final hours value is rounded, e.g.
			// 5400 becomes 1.5.
			return RoundIfNeeded(seconds.ConvertSecondsToMinutes(null).ConvertMinutesToHours(null), Decimals);
		}

		private static double RoundIfNeeded(double ret, int? Decimals)
		{
			if (Decimals.HasValue)
				ret = Math.Round(ret, Decimals.Value);

			return ret;
		}
	}
}
