using System;
using System.Collections.Generic;

namespace BrineRio
{
    /// <summary>
    /// This class represents an enum item and attached information to it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EnumType<T>
    {
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; protected internal set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; protected internal set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; protected internal set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value { get; protected internal set; }

        /// <summary>
        /// Gets or sets the enum item.
        /// </summary>
        /// <value>The enum item.</value>
        public T EnumItem { get; protected internal set; }
    }

    /// <summary>
    /// This class represents an enum item and attached information to it.
    /// </summary>
    public class EnumType : EnumType<object>
    {
        /// <summary>
        /// Gets all items of given enum type with additional information for
        /// display and enum.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        /// <remarks>This method exists to reduce "object boxing and unboxing".</remarks>
        public static IEnumerable<EnumType> GetItems(Type type)
        {
            // Passing null keeps the default zero handling, where zero members are dropped only
            // for [Flags] enums.
            return Convert(GetItemsInternal<object>(type, null));
        }

        /// <summary>
        /// Gets all items of given enum type with additional information for
        /// display and enum.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="includeZeroValue">if set to <c>true</c> values with zero  numeric value will be included in result set, even if it does not exist in enum type.</param>
        /// <returns></returns>
        /// <remarks>This method exists to reduce "object boxing and unboxing".</remarks>
        public static IEnumerable<EnumType> GetItems(Type type, bool includeZeroValue)
        {
            return Convert(GetItemsInternal<object>(type, includeZeroValue));
        }

        /// <summary>
        /// Gets all items of given enum type with additional information for
        /// display and enum.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="includeZeroValue">if set to <c>true</c> values with zero  numeric value will be included in result set, even if it does not exist in enum type.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Enum types only can be passed into this method.</exception>
        /// <remarks>This method exists to reduce "object boxing and unboxing".</remarks>
        internal static IEnumerable<EnumType> GetItems(Type type, bool? includeZeroValue)
        {
            // The nullable overload lets internal callers pass null for the default; plain bool
            // arguments bind to the public overload.
            return Convert<object>(GetItemsInternal<object>(type, includeZeroValue));
        }

        /// <summary>
        /// Gets all items of given enum type with additional information for
        /// display and enum.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Enum types only can be passed into this method.</exception>
        public static IEnumerable<EnumType<T>> GetItems<T>()
        {
            return EnumType.GetItemsInternal<T>(typeof(T), null);
        }

        /// <summary>
        /// Gets all items of given enum type with additional information for
        /// display and enum.
        /// </summary>
        /// <param name="includeZeroValue">if set to <c>true</c> values with zero  numeric value will be included in result set, even if it does not exist in enum type.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Enum types only can be passed into this method.</exception>
        public static IEnumerable<EnumType<T>> GetItems<T>(bool includeZeroValue)
        {
            return EnumType.GetItemsInternal<T>(typeof(T), includeZeroValue);
        }

        /// <summary>
        /// Because this is an iterator, a non-enum type raises ArgumentException only when
        /// enumeration starts, not at the call.
        /// </summary>
        private static IEnumerable<EnumType<T>> GetItemsInternal<T>(Type type, bool? includeZeroValue)
        {
            if (!type.IsEnum)
                throw new ArgumentException("Enum types only can be passed into this method.");

            // A synthetic "None" item with value 0 comes first only when zero is requested and the
            // enum defines no zero member.
            if (includeZeroValue == true && !Enum.IsDefined(type, 0))
                yield return new EnumType<T>() 
                { 
                    Name = "None", 
                    Value = 0, 
                    DisplayName = "None", 
                    Description = "None",
                    EnumItem = (T)Enum.Parse(type, "0")
                };

            // Names come in ascending order of their unsigned values. Aliases that share one value
            // each produce their own item.
            foreach (var each in Enum.GetNames(type))
            {
                var value = Enum.Parse(type, each);
                // Value unboxes straight to int, so the enum's underlying type must be int; byte,
                // long and other bases throw InvalidCastException.
                var result = new EnumType<T>()
                {
                    Name = each,
                    Value = (int)value,
                    DisplayName = value.GetDisplayNameInternal(),
                    Description = value.GetDescriptionInternal(),
                    EnumItem = (T)value
                };

                // Zero members are kept for true and dropped for false. For null they are dropped
                // only when the enum carries [Flags]. E.g. [Flags] None=0, Read=1, Write=2 with
                // null gives Read and Write.
                if (result.Value == 0 && (includeZeroValue == false || (includeZeroValue == null && type.IsDefined(typeof(FlagsAttribute), false))))
                    continue;

                yield return result;
            }
        }

        /// <summary>
        /// Lazily copies each EnumType&lt;object&gt; into the non-generic type, making new
        /// instances on every enumeration.
        /// </summary>
        private static IEnumerable<EnumType> Convert<T>(IEnumerable<EnumType<T>> source)
        {
            foreach (var each in source)
                yield return Convert(each);
        }

        private static EnumType Convert<T>(EnumType<T> source)
        {
            return new EnumType()
            {
                Name = source.Name,
                Value = source.Value,
                DisplayName = source.DisplayName,
                Description = source.Description,
                EnumItem = source.EnumItem
            };
        }
    }
}
