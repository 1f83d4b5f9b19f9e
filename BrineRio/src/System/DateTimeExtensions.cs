namespace System
{
	/// <summary>
	/// Provides support methods for the DateTime Extension methods.
	/// </summary>
	public static class DateTimeExtensions
	{
		#region DateTime extension methods
		/// <summary>
		/// Gets Day Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Day Name if exist; otherwise empty string.</returns>
		public static string GetDayName(this DateTime obj)
		{
			// Uses the current culture, so the result changes with the thread's culture setting.
			return DateTimeExtensions.GetDayName(obj, Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Day Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing Day Name if exist; otherwise empty string.</returns>
		public static string GetDayName(this DateTime obj, Globalization.CultureInfo culture)
		{
			// The culture overloads reject null instead of falling back to the current culture.
			if (culture == null) throw new ArgumentNullException("culture");
			// The name comes from the culture's DateTimeFormat, so e.g. a Monday gives a different
			// word in each language.
			return culture.DateTimeFormat.GetDayName(obj.DayOfWeek);
		}

		/// <summary>
		/// Gets Abbreviated Day Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Abbreviated Day Name if exist; otherwise empty string.</returns>
		public static string GetAbbreviatedDayName(this DateTime obj)
		{
			// Delegates to the culture overload with the thread's current culture.
			return DateTimeExtensions.GetAbbreviatedDayName(obj, Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Abbreviated Day Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing Abbreviated Day Name if exist; otherwise empty string.</returns>
		public static string GetAbbreviatedDayName(this DateTime obj, Globalization.CultureInfo culture)
		{
			if (culture == null) throw new ArgumentNullException("culture");
			// Abbreviated names are culture data, so their length is not fixed across cultures.
			return culture.DateTimeFormat.GetAbbreviatedDayName(obj.DayOfWeek);
		}

		/// <summary>
		/// Gets Shortest Day Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Shortest Day Name if exist; otherwise empty string.</returns>
		public static string GetShortestDayName(this DateTime obj)
		{
			return DateTimeExtensions.GetShortestDayName(obj, Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Shortest Day Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing a Shortest Day Name if exist; otherwise empty string.</returns>
		public static string GetShortestDayName(this DateTime obj, Globalization.CultureInfo culture)
		{
			if (culture == null) throw new ArgumentNullException("culture");
			// Shortest names can be as short as one or two characters and may repeat between days
			// in some cultures.
			return culture.DateTimeFormat.GetShortestDayName(obj.DayOfWeek);
		}

		/// <summary>
		/// Gets Month Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Month Name if exist; otherwise empty string.</returns>
		public static string GetMonthName(this DateTime obj)
		{
			return DateTimeExtensions.GetMonthName(obj, Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Month Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing Month Name if exist; otherwise empty string.</returns>
		public static string GetMonthName(this DateTime obj, Globalization.CultureInfo culture)
		{
			if (culture == null) throw new ArgumentNullException("culture");
			// Month is 1 to 12 here, matching the index GetMonthName expects.
			return culture.DateTimeFormat.GetMonthName(obj.Month);
		}

		/// <summary>
		/// Gets Abbreviated Month Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Abbreviated Month Name if exist; otherwise empty string.</returns>
		public static string GetAbbreviatedMonthName(this DateTime obj)
		{
			return DateTimeExtensions.GetAbbreviatedMonthName(obj, Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Abbreviated Month Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing Abbreviated Month Name if exist; otherwise empty string.</returns>
		public static string GetAbbreviatedMonthName(this DateTime obj, Globalization.CultureInfo culture)
		{
			if (culture == null) throw new ArgumentNullException("culture");
			// Uses the month number of the DateTime as given, without converting it to the
			// culture's calendar.
			return culture.DateTimeFormat.GetAbbreviatedMonthName(obj.Month);
		}

		/// <summary>
		/// Gets Era Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Era Name if exist; otherwise empty string.</returns>
		public static string GetEraName(this DateTime obj)
		{
			return obj.GetEraName(Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Era Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing Era Name if exist; otherwise empty string.</returns>
		public static string GetEraName(this DateTime obj, Globalization.CultureInfo culture)
		{
			if (culture == null) throw new ArgumentNullException("culture");
			// The era is taken from the culture's own calendar, so the same date can map to
			// different eras in cultures with non-Gregorian calendars.
			return culture.DateTimeFormat.GetEraName(culture.Calendar.GetEra(obj));
		}

		/// <summary>
		/// Gets Abbreviated Era Name for the specified DateTime instance using the current culture.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <returns>String representing Abbreviated Era Name if exist; otherwise empty string.</returns>
		public static string GetAbbreviatedEraName(this DateTime obj)
		{
			return DateTimeExtensions.GetAbbreviatedEraName(obj, Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gets Abbreviated Era Name for the specified DateTime and CultureInfo instance.
		/// </summary>
		/// <param name="obj">The DateTime instance.</param>
		/// <param name="culture">The CultureInfo instance.</param>
		/// <returns>String representing Abbreviated Era Name if exist; otherwise empty string.</returns>
		public static string GetAbbreviatedEraName(this DateTime obj, Globalization.CultureInfo culture)
		{
			if (culture == null) throw new ArgumentNullException("culture");
			// Same era lookup as GetEraName, but returns the culture's abbreviated form.
			return culture.DateTimeFormat.GetAbbreviatedEraName(culture.Calendar.GetEra(obj));
		}
		#endregion
	}
}
