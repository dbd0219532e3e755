/*
 * A list that reports additions and removals through two events, each carrying a new list of the
 * affected items. Its mutators hide the List<T> members, so calls made through a List<T> reference
 * raise nothing.
 */
using System;
using System.Collections.Generic;

namespace Fenratro.Utility
{
	public class EventBasedList<T> : List<T>
	{
		public class ItemChangeEventArgs : EventArgs
		{
			public List<T> Items { get; private set; }
			public ItemChangeEventArgs(List<T> items) { Items = items; }
		}

		public event EventHandler<ItemChangeEventArgs> ItemAdded;
		public event EventHandler<ItemChangeEventArgs> ItemRemoved;

		public T this[int index]
		{
			get => base[index];
			set
			{
				// Setting an equal value raises nothing. Otherwise the old item is reported as
				// removed and the new one as added, with null items left out of either event. Both
				// events fire before the slot is written.
				if(!EqualityComparer<T>.Default.Equals(base[index], value))
				{
					if(base[index] != null) OnItemRemoved(new List<T> { base[index] });
					if(value != null) OnItemAdded(new List<T> { value });
					base[index] = value;
				}
			}
		}

		public virtual void Add(T item)
		{
			base.Add(item);
			OnItemAdded(new List<T>() { item });
		}

		public void AddRange(IEnumerable<T> collection)
		{
			base.AddRange(collection);
			// The event list is built by enumerating collection a second time, after it has been
			// added.
			OnItemAdded(new List<T>(collection));
		}

		public virtual bool Remove(T item)
		{
			var rtn = base.Remove(item);
			if(rtn)
				OnItemRemoved(new List<T>() { item });
			return rtn;
		}

		public void RemoveAt(int index)
		{
			var item = this[index];
			base.RemoveAt(index);
			OnItemRemoved(new List<T>() { item });
		}
		
		public void RemoveRange(int index, int count)
		{
			var list = GetRange(index, count);
			base.RemoveRange(index, count);
			OnItemRemoved(list);
		}

		public int RemoveAll(Predicate<T> match)
		{
			var list = new List<T>();
			// Matches are gathered before removal, so match runs over the items twice. ItemRemoved
			// fires even when the gathered list is empty.
			foreach(var t in this)
				if(match(t))
					list.Add(t);
			var rtn = base.RemoveAll(match);
			OnItemRemoved(list);
			return rtn;
		}

		public new void Insert(int index, T item)
		{
			base.Insert(index, item);
			OnItemAdded(new List<T>() { item });
		}

		public void InsertRange(int index, IEnumerable<T> collection)
		{
			base.InsertRange(index, collection);
			OnItemAdded(new List<T>(collection));
		}

		private void OnItemAdded(List<T> list)
		{
			ItemAdded?.Invoke(this, new ItemChangeEventArgs(list));
		}

		private void OnItemRemoved(List<T> list)
		{
			ItemRemoved?.Invoke(this, new ItemChangeEventArgs(list));
		}

		public override string ToString()
		{
			// Each item is followed by ", ", so items 1 and 2 give "{ 1, 2, }".
			if(Count == 0) return "{ }";
			string rtn = "{ ";
			foreach(var item in this)
				rtn += item + ", ";
			rtn += "}";
			return rtn;
		}
	}
}
