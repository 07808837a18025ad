/*
 * Tests which declared members of an enum's type are set in a given value, checking every member
 * that Enum.GetValues returns with Enum.HasFlag.
 */
using System;
using System.Collections.Generic;

namespace QuameLor.Core.ClassExtensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Results are yielded lazily. A member whose value is 0 passes HasFlag for any input, so
		/// such a member is always yielded and always counted as active.
		/// </summary>
		public static IEnumerable<Enum> GetFlags(this Enum input)
		{
			foreach (Enum value in Enum.GetValues(input.GetType()))
			{
				if (input.HasFlag(value))
				{
					yield return value;
				}
			}
		}

		/// <summary>
		/// With members A = 1 and B = 2, the value 3 returns true and the value 1 returns false.
		/// </summary>
		public static bool HasAllFlagsSet(this Enum inst)
		{
			foreach (Enum flag in Enum.GetValues(inst.GetType()))
			{
				if (!inst.HasFlag(flag))
				{
					return false;
				}
			}
			return true;
		}

		public static int ActiveFlagsCount(this Enum inst)
		{
			int num = 0;
			foreach (Enum flag in Enum.GetValues(inst.GetType()))
			{
				if (inst.HasFlag(flag))
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// A zero-valued member is never counted here, because HasFlag is true for it.
		/// </summary>
		public static int InactiveFlagsCount(this Enum inst)
		{
			int num = 0;
			foreach (Enum flag in Enum.GetValues(inst.GetType()))
			{
				if (!inst.HasFlag(flag))
				{
					num++;
				}
			}
			return num;
		}
	}
}
