using System.Data;
using System.Linq;

namespace System.Collections.Generic
{
	/// <summary>
	/// Support methods shared by the collection extension methods.
	/// </summary>
	internal static class CollectionExtensions
	{
		/// <summary>
		/// Builds a DataTable with a column per public property of T and a row per item.
		/// </summary>
		internal static DataTable ToDataTableInternal<T>(IEnumerable<T> source)
		{
			var properties = typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
			var table = new DataTable(typeof(T).Name);
			foreach (var property in properties)
				table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);

			foreach (T item in source)
				table.Rows.Add(properties.Select(p => p.GetValue(item, null) ?? DBNull.Value).ToArray());

			return table;
		}
	}
}
