/*
 * Walks a list with a stride, copies a contiguous range, and joins items into text with a separate
 * final delimiter; Join uses Subset to take every item except the last.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuameLor.Core.ClassExtensions
{
	public static class ListExtension
	{
		/// <summary>
		/// Yields the items at indices 0, step, 2·step and so on, and yields nothing for a null
		/// list. Step must be positive, because the index does not advance otherwise.
		/// </summary>
		public static IEnumerable<T> Step<T>(this IList<T> input, int step = 1)
		{
			if (input != null)
			{
				int i = 0;
				while (i < input.Count)
				{
					yield return input[i];
					int num = i + step;
					i = num;
				}
			}
		}

		/// <summary>
		/// Copies count items starting at offset; an index past the end throws from the list
		/// indexer.
		/// </summary>
		public static List<T> Subset<T>(this List<T> list, int offset, int count)
		{
			List<T> subset = new List<T>(count);
			for (int i = offset; i < offset + count; i++)
			{
				subset.Add(list[i]);
			}
			return subset;
		}

		/// <summary>
		/// With delim1 ", " and delim2 " and ", [a, b, c] gives "a, b and c" and [a, b] gives "a
		/// and b"; a null delim2 falls back to delim1.
		/// </summary>
		public static string Join<T>(this List<T> list, string delim1, string delim2)
		{
			if (list == null)
			{
				return null;
			}
			if (list.Count == 0)
			{
				return string.Empty;
			}
			if (list.Count == 1)
			{
				return string.Format("{0}", list[0]);
			}
			if (list.Count == 2)
			{
				return string.Join(delim2 ?? delim1, list);
			}
			List<T> leadingItems = list.Subset(0, list.Count - 1);
			return string.Format("{0}{1}{2}", string.Join(delim1, leadingItems), delim2 ?? delim1, list[list.Count - 1]);
		}
	}
}
