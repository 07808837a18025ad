/*
 * Returns an array element at a pseudo-random index, using the caller's generator or a new one
 * seeded from a fresh GUID's hash.
 */
using System;

namespace QuameLor.Core.ClassExtensions
{
	public static class ArrayExtensions
	{
		public static T GetRandomItem<T>(this T[] array, Random random = null)
		{
			Random generator;
			if (random == null)
			{
				Guid guid = Guid.NewGuid();
				generator = new Random(guid.GetHashCode());
			}
			else
			{
				generator = random;
			}
			// Next(5000) yields 0 to 4999, which the modulo folds into the array; a draw of 4001
			// with length 3 picks index 2.
			return array[generator.Next(5000) % array.Length];
		}
	}
}
