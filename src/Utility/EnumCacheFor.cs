/*
 * Builds, once per type T, a read-only list of the enum's members as name/value pairs. It also
 * records the smallest and largest member value as int, found by walking EnumsNET's non-generic
 * member list in the static constructor.
 */
using System;
using EnumsNET.NonGeneric;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Fenratro.Utility
{
	/// <summary>
	/// 泛型枚舉的cache
	/// </summary>
	public static class EnumCacheFor<T>
		where T : struct, IConvertible
	{
		public struct Member
		{
			public readonly string name;
			public readonly T value;

			public Member(string name, T value)
			{
				this.name = name;
				this.value = value;
			}
		}

		public static readonly IReadOnlyList<Member> Members;
		public static readonly int MaxValue;
		public static readonly int MinValue;

		static EnumCacheFor()
		{
			var members = new List<Member>();
			// The bounds start at the opposite extremes so the first member sets both. For values
			// 2, 5, 3 they end as MinValue 2 and MaxValue 5.
			int minValue = int.MaxValue, maxValue = int.MinValue;

			foreach (EnumsNET.EnumMember member in EnumsNET.NonGeneric.NonGenericEnums.GetMembers(typeof(T)))
			{
				members.Add(new Member(member.Name, (T)member.Value));
				minValue = Math.Min(minValue, member.ToInt32());
				maxValue = Math.Max(maxValue, member.ToInt32());
			}

			Members = members.AsReadOnly();
			MaxValue = maxValue;
			MinValue = minValue;
		}
	}
}
