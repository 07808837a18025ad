/*
 * Formats each header as "Name: v1,v2" and joins these lines with the given separator, for example
 * a line break.
 */
using System.Collections.Generic;
using System.Net;

namespace QuameLor.Core.ClassExtensions
{
	public static class WebHeaderCollectionExtensions
	{
		public static string Join(this WebHeaderCollection coll, string separator)
		{
			List<string> list = new List<string>();
			for (int i = 0; i < coll.Count; i++)
			{
				list.Add(coll.GetKey(i) + ": " + string.Join(",", coll.GetValues(i)));
			}
			return string.Join(separator, list);
		}
	}
}
