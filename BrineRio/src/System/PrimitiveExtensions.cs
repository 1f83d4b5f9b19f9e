namespace System
{
	/// <summary>
	/// Provides support methods for the Primitive Extension methods.
	/// </summary>
    public static class PrimitiveExtensions
    {
        /// <summary>
        /// Parses the given string into the given type.
        /// </summary>
        /// <typeparam name="T">The class to base parse against</typeparam>
        /// <param name="str">The string to try parsing</param>
        /// <returns>The parsed value; null if the value could not be parsed.</returns>
        public static T ParseValue<T> (this string str) where T : class
        {
            // Non-class results cannot come back through this method because T is constrained to
            // class.
            return ParseValueOrNull(str, typeof (T)) as T;
        }

        /// <summary>
        /// Returns the derived value from the given string as the given type.
        /// </summary>
        /// <param name="str">The string to derive the value from</param>
        /// <param name="type">The type we would like to call this derived string</param>
        /// <returns>
        /// The object value of the derived string as the given type; null if value
        /// could not be parsed
        /// </returns>
        public static object ParseValueOrNull(this string str, Type type)
        {
            // A null string always gives null, whatever the target type.
            if (str == null)
                return null;
            // Strings are returned as given without any parsing.
            if (type == typeof (string))
                return str;
            if (type.IsEnum)
            {
                // Numeric text is tried first, so "2" maps to the enum member with value 2 even if
                // it is not defined.
                var objValue = TryParseOrParseUsingReflection(str, typeof (int));

                if (objValue != null)
                    return Enum.ToObject(type, objValue);

                try
                {
                    // Otherwise the text is parsed as a member name; a failure gives null instead
                    // of an exception.
                    return Enum.Parse(type, str);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof (Nullable<>))
                {
                    // Nullable targets are parsed as their underlying type, so "5" for int? goes
                    // through int's TryParse.
                    type = Nullable.GetUnderlyingType(type);
                }

                return TryParseOrParseUsingReflection(str, type);
            }
        }

        /// <summary>
        /// Returns the derived value from the given string as the given value type.
        /// </summary>
        /// <typeparam name="T">The value type to parse into</typeparam>
        /// <param name="str">The string to derive the value from</param>
        /// <returns>The parsed value; null if the value could not be parsed.</returns>
        public static T? ParseValueOrNull<T>(this string str) where T : struct
        {
            return (T?)ParseValueOrNull(str, typeof(T));
        }

        /// <summary>
        /// Tries the parse or parse using reflection.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="type">The type.</param>
        /// <returns>The parsed value; null if the string could not be parsed.</returns>
        private static object TryParseOrParseUsingReflection (string str, Type type)
        {
            // Get Type's Parse Method

            object[] args = new object[] {str, null};
            // Looks for the static TryParse(string, out T) pattern; the out value lands in
            // args[1].
            var parse = type.GetMethod("TryParse", new Type[] {typeof(string), type.MakeByRefType()});

            if (parse != null && (bool)parse.Invoke(null, args))
            {
                // TryParse Succeeded
                return args[1];
            }

            // Falls back to Parse(string) when TryParse is missing or returns false.
            parse = type.GetMethod("Parse", new Type[] {typeof(string)});

            // A type with neither method throws rather than returning null.
            if (parse == null)
                throw new ArgumentException("Type parameter must have a TryParse or Parse method and " + type.Name + " does not.");

            try
            {
                args = new object[] {
		            str// string to parse
	            };
                // Parse failures are wrapped by reflection, so the TargetInvocationException catch
                // turns them into null.
                return parse.Invoke(null, args);
            }
            catch (Reflection.TargetInvocationException)
            {
                // exception occured in Parse method, which was not able to parse this string.
            }
            catch (FormatException)
            {
                // problem formatting the string into the resulting type
            }

            // Reached only when Parse threw one of the two caught exception types.
            return null;
        }

        /// <summary>
        /// Attempts a FUNCTION and returns the result if succesfull
        /// Otherwise it returns the default value of the expected result type
        /// </summary>
        /// <typeparam name="TSource">The type of the start object</typeparam>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <param name="obj">The Start Object</param>
        /// <param name="operation">The Function to be called</param>
        /// <param name="defaultValue">The value returned when the function fails</param>
        /// <returns>The result of the function, or <paramref name="defaultValue"/> if it failed</returns>
        public static TResult Try<TSource, TResult>(this TSource obj, Func<TSource, TResult> operation, TResult defaultValue = default(TResult))
        {
            // Every exception, of any kind, is swallowed and replaced by defaultValue.
            try { return operation(obj); }
            catch { return defaultValue; }
        }
        /// <summary>
        /// Attempts an ACTION and returns TRUE if succesfull
        /// Otherwise it returns FALSE
        /// </summary>
        /// <typeparam name="TSource">The type of the start object</typeparam>
        /// <param name="obj">The Start Object</param>
        /// <param name="operation">The Action to be called</param>
        /// <returns>True if the action succeeded; otherwise false</returns>
        public static bool Try<TSource>(this TSource obj, Action<TSource> operation)
        {
            // Any exception gives false; the exception itself is lost.
            try { operation(obj); return true; }
            catch { return false; }
        }
    }
}
