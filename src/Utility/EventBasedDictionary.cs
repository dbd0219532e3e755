/*
 * A dictionary that raises events on add, value change, removal and clear by hiding the base
 * members. Calls made through a Dictionary<T,U> reference reach the base versions and raise
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace Fenratro.Utility
{
	[Serializable]
	public class EventBasedDictionary<T, U> : Dictionary<T, U>
	{
		/// <summary>
		/// Setting a missing key adds it and raises ItemAdded; setting a present key raises
		/// ValueChanged.
		/// </summary>
		public new U this[T key]
		{
			get => base[key];
			set
			{
				if (!ContainsKey(key)) { Add(key, value); return; }
				var val = base[key];
				base[key] = value;
				// Raised after the store, with the old value first and the new value second.
				ValueChanged?.Invoke(key, val, value);
			}
		}

		public event Action<T, U, U> ValueChanged;
		public event Action<T, U> ItemAdded;
		public event Action<T> ItemRemove;

		public virtual void Add(T key, U value)
		{
			base.Add(key, value);
			ItemAdded?.Invoke(key, value);
		}

		public virtual bool Remove(T key)
		{
			var rtn = base.Remove(key);
			if(rtn) ItemRemove?.Invoke(key);
			return rtn;
		}

		public new void Clear()
		{
			// ItemRemove fires for each key before the entries are dropped, so handlers can still
			// read the values.
			foreach(var k in Keys)
			{
				ItemRemove?.Invoke(k);
			}
			base.Clear();
		}
	}
}
