/*
 * An enum array that raises ValueChanged with the key and the new value whenever a slot is set,
 * whether by enum or by position.
 */
using System;

namespace Fenratro.Utility
{
	public class EventBasedEnumArray<TEnum, TValue> : EnumArray<TEnum, TValue>
		where TEnum : struct, Enum
	{
		public override TValue this[int index]
		{
			get => base[index];
			// The event fires before the value is stored, so handlers that read the array see the
			// old value.
			set { OnValueChanged(indexToEnumMapping[index], value); base[index] = value; }
		}
		public override TValue this[TEnum index]
		{
			get => base[index];
			set { OnValueChanged(index, value); base[index] = value; }
		}

		public event Action<TEnum, TValue> ValueChanged;

		protected virtual void OnValueChanged(TEnum key, TValue value)
		{
			ValueChanged?.Invoke(key, value);
		}
	}
}
