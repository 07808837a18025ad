using System;

namespace QuameLor.Core.ClassExtensions
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// A fresh Random per call is seeded from a GUID so that quick calls differ. An empty array
		/// throws DivideByZeroException.
		/// </summary>
		public static T GetRandomItem<T>(this T[] array, Random random = null)
		{
			Random obj;
			if (random == null)
			{
				Guid guid = Guid.NewGuid();
				obj = new Random(guid.GetHashCode());
			}
			else
			{
				obj = random;
			}
			Random random2 = obj;
			return array[random2.Next(5000) % array.Length];
		}
	}
}
