/*
 * Stores one value per member of an enum in a flat array. Static tables, built once per type, turn
 * an enum value into a slot and a slot back into its member. Slots follow the member order that
 * EnumCacheFor reports. The storage is rented from the shared ArrayPool and handed back from the
 * finalizer.
 */
using System.Buffers;
using System.Collections;
using System.Collections.Generic;

using EnumsNET;

namespace Fenratro.Utility
{
	/// <summary>
	/// 泛型枚舉陣列
	/// </summary>
	public class EnumArray<TEnum, TValue> : IEnumerable<KeyValuePair<TEnum, TValue>>, IEnumerable, System.ICloneable
		where TEnum : struct, System.Enum
	{
		protected static readonly int[] enumToIndexMapping;
		protected static readonly TEnum[] indexToEnumMapping;
		protected static readonly int baseIndex;
		protected static readonly int count;
		private readonly TValue[] array;

		static EnumArray()
		{
			// The table is sized by the span of values, not by the member count. For members A=2,
			// B=5, C=3 in that order, baseIndex is 2 and the table has 4 entries that become {0,
			// 2, 0, 1}. A value that isn't a member, such as 4, reads 0 and so lands in the first
			// member's slot.
			enumToIndexMapping = new int[EnumCacheFor<TEnum>.MaxValue - EnumCacheFor<TEnum>.MinValue + 1];
			indexToEnumMapping = new TEnum[EnumCacheFor<TEnum>.Members.Count];
			baseIndex = EnumCacheFor<TEnum>.MinValue;
			count = EnumCacheFor<TEnum>.Members.Count;

			IReadOnlyList<EnumCacheFor<TEnum>.Member> members = EnumCacheFor<TEnum>.Members;

			for (var index = 0; index < members.Count; ++index)
			{
				int num = members[index].value.ToInt32() - baseIndex;
				enumToIndexMapping[num] = index;
				indexToEnumMapping[index] = members[index].value;
			}
		}
		public int Count => EnumArray<TEnum, TValue>.count;

		public virtual TValue this[int index]
		{
			// An index past the last member reads the first slot.
			get => index >= EnumArray<TEnum, TValue>.count ? array[0] : array[index];
			set => array[index] = value;
		}
		public virtual TValue this[TEnum index]
		{
			// A value outside MinValue..MaxValue gives an index outside the table.
			get => array[enumToIndexMapping[index.ToInt32() - baseIndex]];
			set => array[enumToIndexMapping[index.ToInt32() - baseIndex]] = value;
		}

		public EnumArray()
		{
			// Rent can return an array longer than count; only the first count slots are read or
			// written here.
			array = ArrayPool<TValue>.Shared.Rent(EnumArray<TEnum, TValue>.count);
		}

		public EnumArray(EnumArray<TEnum, TValue> obj)
		{
			array = ArrayPool<TValue>.Shared.Rent(EnumArray<TEnum, TValue>.count);
			if(obj != null)
				for (int index = 0; index < count; ++index)
				{
					this.array[index] = obj[index];
				}
		}

		~EnumArray()
		{
			ArrayPool<TValue>.Shared.Return(array, true);
		}

		public object Clone()
		{
			// Values are copied slot by slot, so reference-type values are shared between the copy
			// and the original.
			var e = new EnumArray<TEnum, TValue>();
			for(int i = 0; i < count; i++)
			{
				e.array[i] = array[i];
			}
			return e;
		}

		public IEnumerator<KeyValuePair<TEnum, TValue>> GetEnumerator()
		{
			IReadOnlyList<EnumCacheFor<TEnum>.Member> members = EnumCacheFor<TEnum>.Members;

			for (var i = 0; i < members.Count; i++)
				yield return new KeyValuePair<TEnum, TValue>(members[i].value, this[members[i].value]);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Clear()
		{
			for (int i = 0; i < Count; i++)
			{
				this[i] = default;
			}
		}

		public void Add(TEnum key, TValue value)
		{
			this[key] = value;
		}

		public void AddRange(IEnumerable<KeyValuePair<TEnum, TValue>> enumerable)
		{
			foreach(var pair in enumerable)
			{
				this[pair.Key] = pair.Value;
			}
		}

		public void Remove(TEnum key)
		{
			this[key] = default;
		}

		public bool HasData()
		{
			return true;
		}

		public bool ContainsKey(TEnum key)
		{
			return true;
		}
	}
}
