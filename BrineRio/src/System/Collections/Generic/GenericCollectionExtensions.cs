using System.Data;
using System.Linq;

namespace System.Collections.Generic
{
	/// <summary>
	/// Provides support methods for the IEnumerable Extension methods.
	/// </summary>
	public static class GenericCollectionExtensions
	{
		#region ICollection extension methods
		/// <summary>
		/// Adds the elements of the specified collection to the end of the <see cref="ICollection"/>.
		/// </summary>
		/// <typeparam name="T">The type of elements in the collection.</typeparam>
		/// <param name="collection">The collection to add the <paramref name="items"/> to.</param>
		/// <param name="items">The items to add to the <paramref name="collection"/>.</param>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var element in items)
			{
				collection.Add(element);
			}
		}
		#endregion



		#region IList extension methods
		/// <summary>
		/// Removes the specified items from the IList object.
		/// </summary>
		/// <typeparam name="T">The type of elements.</typeparam>
		/// <param name="list">The list.</param>
		/// <param name="predicate">The predicate.</param>
		public static void Remove<T>(this IList<T> list, Func<T, bool> predicate)
		{
			if (list == null) return;
			// The matches are copied to a list first so the source list is not changed while the
			// query still enumerates it.
			var forRemoval = list.Where(predicate).ToList();
			// Each pass removes only the first element equal to the match, so duplicates are each
			// removed once per listed copy.
			foreach (var item in forRemoval) list.Remove(item);
		}
		#endregion



		/// <summary>
		/// Returns the middle value of the projected data, or default(TReturn) when the source is
		/// empty.
		/// </summary>
		public static TReturn Median<TSource, TReturn>(this IEnumerable<TSource> source, Func<TSource, TReturn> predicate) where TReturn : IComparable
		{
			TReturn[] data = source.Select<TSource, TReturn>(predicate).ToArray();
			int count = data.Length;
			if (count > 0)
			{
				// Sorting uses IComparable, which TReturn is constrained to provide.
				Array.Sort(data);
				if (count % 2 == 0)
				{
					// An even count averages the two middle values through double, e.g. 2 and 5
					// give 3.5, which ChangeType then converts back to TReturn and may round for
					// integer types.
					double lowerMiddle = Convert.ToDouble(data[count / 2 - 1]);
					double upperMiddle = Convert.ToDouble(data[count / 2]);
					return (TReturn)Convert.ChangeType((lowerMiddle + upperMiddle) / 2, typeof(TReturn));
				}
				else
				{
					// An odd count takes the middle element, e.g. index 2 of five sorted values.
					return data[count / 2];
				}
			}
			return default(TReturn);
		}



		public static IEnumerable<T> Peek<T>(this Stack<T> stack, int count)
		{
			// This check runs on first enumeration, not at the call, because the method is an
			// iterator.
			VerifyStackCount(stack, count);
			for (int i = 0; i < count; i++)
			{
				// Stack enumeration starts at the top, so index 0 is the item Pop would return
				// next.
				yield return stack.ElementAt(i);
			}
		}



		public static List<T> Pop<T>(this Stack<T> stack, int count)
		{
			// Checking up front means either all requested items are popped or none are.
			VerifyStackCount(stack, count);

			List<T> popped = new List<T>();
			for (int i = 0; i < count; i++)
			{
				// The list holds items in pop order, top of the stack first.
				popped.Add(stack.Pop());
			}

			return popped;
		}



		#region Helpers
		private static void VerifyStackCount<T>(Stack<T> stack, int count)
		{
			// A count of zero or less always passes and yields nothing.
			if (stack.Count < count)
			{
				throw new InvalidOperationException("Not enough items in the stack.");
			}
		}
		#endregion



		#region Collections
		/// <summary>
		/// Converts an IEnumerable to a Datatable.
		/// </summary>
		/// <typeparam name="T">The type of elements.</typeparam>
		/// <param name="source">The IEnumerable object to convert.</param>
		/// <returns>A DataTable object representation of the source.</returns>
		public static DataTable ToDataTable<T>(this IEnumerable<T> source)
		{
			return CollectionExtensions.ToDataTableInternal(source);
		}
		#endregion
	}
}
