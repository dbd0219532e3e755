/*
 * Presents an EnumArray as a read-only dictionary keyed by the enum. Reads and writes go straight
 * to the array's slots, and every member is treated as a present key.
 */
using System.Collections;
using System.Collections.Generic;

using EnumsNET;

namespace Fenratro.Utility
{
	/// <summary>
	/// 泛型枚舉字典
	/// </summary>
	public class EnumDictionary<TEnum, TValue> : IEnumerable<KeyValuePair<TEnum, TValue>>, IEnumerable, IReadOnlyDictionary<TEnum, TValue>, IReadOnlyCollection<KeyValuePair<TEnum, TValue>>
		where TEnum : struct, System.Enum
	{
		private EnumArray<TEnum, TValue> dict;
		private System.Type type = typeof(TEnum);

		public EnumDictionary(bool prepareKey = false)
		{
			// TEnum is constrained to Enum, so this check passes for every allowed type and the
			// array is always created.
			if(!type.IsEnum)
				return;

			dict = new EnumArray<TEnum, TValue>();
		}

		public int Count => dict.Count;
		public bool IsReadOnly => false;
		/// <summary>
		/// Keys come from EnumsNET directly, while Values walk the array's slots by position.
		/// </summary>
		public IEnumerable<TEnum> Keys => Enums.GetValues<TEnum>();
		public IEnumerable<TValue> Values
		{
			get
			{
				for (int i = 0; i < dict.Count; i++)
					yield return dict[i];
			}
		}
		public TValue this[TEnum key]
		{
			get => dict[key];
			set => dict[key] = value;
		}

		public IEnumerator<KeyValuePair<TEnum, TValue>> GetEnumerator()
		{
			return dict.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return dict.GetEnumerator();
		}

		public void Clear()
		{
			dict.Clear();
		}

		public bool ContainsKey(TEnum key)
		{
			return true;
		}

		public bool TryGetValue(TEnum key, out TValue value)
		{
			value = dict[key];
			return true;
		}
	}
}
