/*
 * Converts a NameValueCollection into key/value pairs, keeping only the last value of any key that
 * holds several values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace QuameLor.Core.ClassExtensions
{
	public static class NameValueCollectionExtensions
	{
		public static IEnumerable<KeyValuePair<string, string>> ToEnumerable(this NameValueCollection collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			// The query is deferred, so the values are read when the result is enumerated and not
			// when this method returns.
			return from key in collection.AllKeys
				select new KeyValuePair<string, string>(key, collection.GetValues(key).Last());
		}
	}
}
