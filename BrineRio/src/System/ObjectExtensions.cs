using System.Collections.Generic;
using System.Linq;

namespace System
{
	/// <summary>
	/// Provides support methods for the Object Extension methods.
	/// </summary>
	public static class ObjectExtensions
    {
		#region Private Members		
		/// <summary>
		/// Converts an enum type value to its string equivalent.
		/// </summary>
		/// <param name="value">The value to be converted.</param>
		/// <param name="enumType">The type of enum.</param>
		/// <param name="action">The Func that converts each enum value to a string.</param>
		/// <returns>A string representation of the passed-in enum type value.</returns>
		private static string ConvertEnumToString(object value, Type enumType, EnumToString action)
		{
			// Check if the enum value is defined and if the enum type has Flags attribute
			if (!Enum.IsDefined(enumType, value) && enumType.GetCustomAttributes(typeof(FlagsAttribute), false).Count() > 0)
			{
				System.Text.StringBuilder retString = new System.Text.StringBuilder();
				// Flag values are widened to ulong so each defined bit can be tested with a
				// bitwise AND; signed values are sign-extended, so a negative member keeps its bits.
				var enumValue = ToBits(value);
				ulong testEnumValue;

				// Check each value in enum to see if it is in this particular value
				foreach (var itemEnum in Enum.GetValues(enumType))
				{
					testEnumValue = ToBits(itemEnum);
					// A zero member is skipped because it would match every value; each defined
					// member whose bits are all set contributes its name.
					if (testEnumValue != 0 && ((enumValue & testEnumValue) == testEnumValue))
						retString.Append(action(itemEnum) + ", ");
				}

				// Strips the trailing separator, e.g. "Read, Write, " becomes "Read, Write".
				return retString.ToString().TrimEnd(new char[] { ' ', ',' });
			}
			else
				return action(value);
		}

		/// <summary>
		/// Widens an enum value to ulong: unsigned values as they are, signed ones sign-extended.
		/// </summary>
		private static ulong ToBits(object value)
		{
			return Type.GetTypeCode(value.GetType()) == TypeCode.UInt64 ? Convert.ToUInt64(value) : unchecked((ulong)Convert.ToInt64(value));
		}
		#endregion



		#region Extension methods
		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A string representation of the displayable <paramref name="value"/></returns>
		public static string GetDisplayName(this object value)
		{
			// Get the enum value type
			Type typeOfValue = value.GetType();

			// Check if value is enum
			if (typeOfValue.IsEnum /* Ony for enums and not enum fields */ && !(value is Reflection.MemberInfo))
				return ConvertEnumToString(value, typeOfValue, new EnumToString(GetDisplayNameInternal));
			else
				return value.GetDisplayNameInternal();
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A string representation of the passed-in enum type value.</returns>
		internal static string GetDisplayNameInternal(this object value)
		{
			// Enum values resolve to their field through the value's name; without a DisplayName
			// the member name or ToString result is used.
			var displayName = value.GetCustomAttribute<ComponentModel.DisplayNameAttribute>(false);
			return (displayName == null ? value as Reflection.MemberInfo != null ? (value as Reflection.MemberInfo).Name : value.ToString() : displayName.DisplayName);
		}



		/// <summary>
		/// Returns the description attribute of <paramref name="value"/> element.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The description of the <paramref name="value"/>, or its display name if it has none.</returns>
		public static string GetDescription(this object value)
		{
			// Get the enum value type
			Type typeOfValue = value.GetType();

			// Check if value is enum
			if (typeOfValue.IsEnum /* Ony for enums and not enum fields */ && !(value is Reflection.MemberInfo))
				return ConvertEnumToString(value, typeOfValue, new EnumToString(GetDescriptionInternal));
			else
				return value.GetDescriptionInternal();
		}

		/// <summary>
		/// Returns the description attribute of <paramref name="value"/> element.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A string representation of the passed-in enum type value.</returns>
		internal static string GetDescriptionInternal(this object value)
		{
			// Without a Description attribute the display name is returned instead.
			var description = value.GetCustomAttribute<ComponentModel.DescriptionAttribute>(false);
			return (description == null ? GetDisplayName(value) : description.Description);
		}



		/// <summary>
		/// Returns an Attribute of an enum or a Field on an enum value if any.
		/// </summary>
		/// <typeparam name="TAttribute">The type of attribute.</typeparam>
		/// <param name="value">The value.</param>
		/// <returns>An instance that represents specific attribute found on an element source</returns>
		public static TAttribute GetCustomAttribute<TAttribute>(this object value) where TAttribute : Attribute
		{
			// The overload without inherit never looks at inherited attributes.
			return value.GetCustomAttribute<TAttribute>(false);
		}

		/// <summary>
		/// Returns an Attribute of an enum or a Field on an enum value if any.
		/// </summary>
		/// <typeparam name="TAttribute">The type of attribute.</typeparam>
		/// <param name="value">The value.</param>
		/// <param name="inherit">Indicates whether attributes should be inherited from base classes.</param>
		/// <returns>An instance that represents specific attribute found on an inheritance chain</returns>
		public static TAttribute GetCustomAttribute<TAttribute>(this object value, bool inherit) where TAttribute : Attribute
		{
			// Get the member the value refers to
			var member = (value is Reflection.MemberInfo ? new Reflection.MemberInfo[] { (Reflection.MemberInfo)value } : value.GetType().GetMember(value.ToString()));

			// Check if result is valid and has at lead one member
			if (member != null && member.Length > 0)
			{
				// Get target member's custom attributes
				var attributes = member[0].GetCustomAttributes(typeof(TAttribute), inherit);

				// Check if member has attributes and returns first instance of Custom Attribute TAttribute or null if none found
				if (attributes != null && attributes.Length > 0)
					return attributes[0] as TAttribute;
			}
			// Return nothing
			return default(TAttribute);
		}



		/// <summary>
		/// Returns a <see cref="System.Collections.Generic.List{T}"/> of the target type.
		/// </summary>
		/// <typeparam name="T">The target type</typeparam>
		/// <param name="obj">The object</param>
		/// <returns>An empty <see cref="System.Collections.Generic.List{T}"/> of the target type</returns>
		public static List<T> ListOfType<T>(this T obj)
		{
			// The argument is used only to infer T; the list is always new and empty.
			return new List<T>();
		}



		/// <summary>
		/// Copies the property values present in the specified objects. Any differences would be overwritten.
		/// </summary>
		/// <typeparam name="T">Any object that extends the base object class</typeparam>
		/// <param name="fromObject">The object from which the properties value is derived</param>
		/// <param name="toObject">The object to which the new properties value is to be set</param>
		/// <returns>Nothing</returns>
		public static void CopyPropertyValues<T>(this T fromObject, T toObject)
		{
			// Copying with both flags true sets every eligible property, even when the source
			// value is null or empty.
			fromObject.CopyPropertyValues<T>(toObject, true, true);
		}

		/// <summary>
		/// Copies the difference on property values present in the destination object by comparing those values with the source object.
		/// </summary>
		/// <typeparam name="T">Any object that extends the base object class</typeparam>
		/// <param name="fromObject">The object from which the properties value is derived</param>
		/// <param name="toObject">The object to which the new properties value is to be set</param>
		/// <param name="followRelationships">
		/// Indicates if the object properties that are not native to type such as
		/// database relationships should also be updated. Primary keys will never be updated
		/// to avoid replication errors.
		/// </param>
		/// <returns>Nothing</returns>
		public static void UpdatePropertyValues<T>(this T fromObject, T toObject, bool followRelationships)
		{
			// Passing false for overwrite skips source values that are null, empty strings or
			// already equal to the target.
			fromObject.CopyPropertyValues<T>(toObject, followRelationships, false);
		}

		/// <summary>
		/// Copies the difference on property values present in the destination object by comparing those values with the source object.
		/// </summary>
		/// <typeparam name="T">Any object that extends the base object class</typeparam>
		/// <param name="fromObject">The object from which the properties value is derived</param>
		/// <param name="toObject">The object to which the new properties value is to be set</param>
		/// <param name="followRelationships">
		/// Indicates if the object properties that are not native to type such as
		/// database relationships should also be updated. Primary keys will never be updated
		/// to avoid replication errors.
		/// </param>
		/// <returns>The list of changed properties</returns>
		public static List<PropertyChanged> UpdatePropertyValuesWithTracking<T>(this T fromObject, T toObject, bool followRelationships)
		{
			// Change tracking runs without overwriting, so only real differences are copied and
			// recorded.
			return fromObject.CopyPropertyValuesWithTracking<T>(toObject, followRelationships, false);
		}

		/// <summary>
		/// Copies the difference on property values present in the destination object by comparing those values with the source object.
		/// </summary>
		/// <typeparam name="T">Any object that extends the base object class</typeparam>
		/// <param name="fromObject">The object from which the properties value is derived</param>
		/// <param name="toObject">The object to which the new properties value is to be set</param>
		/// <param name="followRelationships">
		/// Indicates if the object properties that are not native to type such as
		/// database relationships should also be updated. Primary keys will never be updated
		/// to avoid replication errors.
		/// </param>
		/// <param name="OverwriteExisting">
		/// Indicates if the object properties that are empty should be skipped or overwrriten
		/// even if they already exist.
		/// </param>
		/// <returns>The list of changed properties</returns>
		public static List<PropertyChanged> UpdatePropertyValuesWithTracking<T>(this T fromObject, T toObject, bool followRelationships, bool OverwriteExisting)
		{
			return fromObject.CopyPropertyValuesWithTracking<T>(toObject, followRelationships, OverwriteExisting);
		}

		/// <summary>
		/// Copies the difference on property values present in the destination object by comparing those values with the source object.
		/// </summary>
		/// <typeparam name="T">Any object that extends the base object class</typeparam>
		/// <param name="fromObject">The object from which the properties value is derived</param>
		/// <param name="toObject">The object to which the new properties value is to be set</param>
		/// <param name="followRelationships">
		/// Indicates if the object properties that are not native to type such as
		/// database relationships should also be updated. Primary keys will never be updated
		/// to avoid replication errors.
		/// </param>
		/// <param name="OverwriteExisting">
		/// Indicates if the object properties that are empty should be skipped or overwrriten
		/// even if they already exist.
		/// </param>
		/// <returns>The list of changed properties</returns>
		private static List<PropertyChanged> CopyPropertyValuesWithTracking<T>(this T fromObject, T toObject, bool followRelationships, bool OverwriteExisting)
		{
			// Get properties from the object
			var properties = typeof(T).GetProperties();

			// Changes are recorded on both paths.
			var changes = new List<PropertyChanged>();

			foreach (var property in properties)
			{
				// Primary keys, read-only properties, indexers and properties of non-public types
				// are never copied.
				if (!(property.PropertyType.IsPublic || property.PropertyType.IsNestedPublic) || !property.CanWrite || property.IsPrimaryKey() || property.GetIndexParameters().Length > 0)
					continue;

				var fromObjValue = property.GetValue(fromObject, null);
				var toObjValue = property.GetValue(toObject, null);

				// Reference-unequal values are compared again with Equals so boxed value types
				// that hold the same value do not count as changed.
				var hasChanged = (fromObjValue != toObjValue) && !(fromObjValue != null ? fromObjValue.Equals(toObjValue) : toObjValue.Equals(fromObjValue));

				// Check the prop to make sure it is not a blank or empty object
				var emptyObj =
					fromObjValue != null &&
					!fromObjValue.Equals("") &&
					!fromObjValue.Equals(toObjValue);

				// When followRelationships is true every eligible property is set directly,
				// including relationship properties, and recorded when it differed.
				if (OverwriteExisting || emptyObj)
					if (followRelationships)
					{
						property.SetValue(toObject, fromObjValue, null);
						if (hasChanged)
							changes.Add(new PropertyChanged(property.Name, toObjValue, fromObjValue));
					}
					else
					{
						// A change is recorded only if the property type was copied and the value
						// differed.
						if (UpdateDataFieldValue(fromObject, toObject, property))
							if (hasChanged)
								changes.Add(new PropertyChanged(property.Name, toObjValue, fromObjValue));
					}
			}

			// Empty when nothing changed.
			return changes;
		}

		/// <summary>
		/// Copies the property values present in the specified objects. Any differences would be overwritten.
		/// </summary>
		/// <typeparam name="T">Any object that extends the base object class</typeparam>
		/// <param name="fromObject">The object from which the properties value is derived</param>
		/// <param name="toObject">The object to which the new properties value is to be set</param>
		/// <param name="followRelationships">
		/// Indicates if the object properties that are not native to type such as
		/// database relationships should also be updated. Primary keys will never be updated
		/// to avoid replication errors.
		/// </param>
		/// <param name="OverwriteExisting">
		/// Indicates if the object properties that are empty should be skipped or overwrriten
		/// even if they already exist.
		/// </param>
		/// <returns>Nothing</returns>
		private static void CopyPropertyValues<T>(this T fromObject, T toObject, bool followRelationships, bool OverwriteExisting)
		{
			// Get properties from the object
			var properties = typeof(T).GetProperties();

			foreach (var property in properties)
			{
				// Same filter as the tracking copy, so both paths agree on which properties are
				// eligible.
				if (!(property.PropertyType.IsPublic || property.PropertyType.IsNestedPublic) || !property.CanWrite || property.IsPrimaryKey() || property.GetIndexParameters().Length > 0)
					continue;

				var fromObjValue = property.GetValue(fromObject, null);
				var toObjValue = property.GetValue(toObject, null);

				// Check the prop to make sure it is not a blank or empty object
				var emptyObj =
					fromObjValue != null &&
					!fromObjValue.Equals("") &&
					!fromObjValue.Equals(toObjValue);

				// With OverwriteExisting false, a null or empty-string source leaves the target
				// value as it was.
				if (OverwriteExisting || emptyObj)
					if (followRelationships)
						property.SetValue(toObject, fromObjValue, null);
					else
						UpdateDataFieldValue(fromObject, toObject, property);
			}
		}



		/// <summary>
		/// Checks if the property should be updated when UpdatePropertyValues is called.
		/// .Net Primitive types and database-mapped columns are updated while other
		/// relationship fields are ignored.
		/// </summary>
		/// <param name="fromObject">The source object</param> 
		/// <param name="toObject">The target object</param>
		/// <param name="pi">The PropertyInfo object who's value is in question</param>
		private static bool UpdateDataFieldValue(object fromObject, object toObject, System.Reflection.PropertyInfo pi)
		{
			// Matching is on the lower-cased short type name, so any type whose name matches is
			// treated as one of these.
			switch (pi.PropertyType.Name.ToLower())
			{
				// Primitives
				case "string":

				// Integer Primitives
				case "int32":
				case "int16":
				case "byte":

				// Special
				case "datetime":
				case "decimal":

					// These listed types are always copied, mapped or not.
					CopyValue(fromObject, toObject, pi);
					return true;

				// Only copy other properties that are database-mapped columns.
				default:

					// Check if this is a database column mapping
					if (pi.GetCustomAttributes(typeof(Data.Linq.Mapping.ColumnAttribute), true).Count() > 0)
					{
						// Any other type is copied only when it carries a LINQ to SQL Column
						// attribute.
						CopyValue(fromObject, toObject, pi);
						return true;
					}
					else
					{
						// Returning false tells the tracking copy that nothing was written.
						return false;
					}
			}
		}

		/// <summary>
		/// Copies the value of a property from one object to another
		/// </summary>
		/// <param name="fromObj">The source object</param>
		/// <param name="toObj">The target object</param>
		/// <param name="pi">The PropertyInfo object who's value is in question</param>
		private static void CopyValue(object fromObj, object toObj, Reflection.PropertyInfo pi)
		{
			// Reads the source value again instead of reusing the one the caller already read.
			pi.SetValue(toObj, pi.GetValue(fromObj, null), null);
		}

		/// <summary>
		/// Checks if the current PropertyInfo object has a ColumnAttribute with IsPrimaryKey flag set to true.
		/// </summary>
		/// <param name="pi">The PropertyInfo object.</param>
		/// <returns>Returns bool</returns>
		private static bool IsPrimaryKey(this Reflection.PropertyInfo pi)
		{
			// Any Column attribute on the property with IsPrimaryKey set excludes it from copying.
			return pi.GetCustomAttributes(typeof(Data.Linq.Mapping.ColumnAttribute), true).Any(q => ((Data.Linq.Mapping.ColumnAttribute)q).IsPrimaryKey);
		}
		#endregion

		#region Delegates
		/// <summary>Delegate to support enum to string cast</summary>
		private delegate String EnumToString(object value);
		#endregion
	}
}

namespace System
{
	/// <summary>
	/// Stores properties that have been changed
	/// </summary>
	public class PropertyChanged
	{
		/// <summary>Property name</summary>
		public string PropertyName;
		/// <summary>Old value</summary>
		public object OldValue;
		/// <summary>New value</summary>
		public object NewValue;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">The property name</param>
		/// <param name="oldVal">The old value</param>
		/// <param name="newVal">The new value</param>
		public PropertyChanged(string name, object oldVal, object newVal)
		{
			// Fields are public and mutable; the record keeps the target's value before the copy
			// as OldValue.
			this.PropertyName = name;
			this.OldValue = oldVal;
			this.NewValue = newVal;
		}
	}

}
