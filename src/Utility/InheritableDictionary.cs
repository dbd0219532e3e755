using System.Collections;
using System.Collections.Generic;
using MessagePack;

namespace Fenratro.Utility
{
    /// <summary>
    /// A dictionary meant to be derived from and still be serialised by MessagePack: its entries
    /// live in the protected member "dictionary", so a derived [MessagePackObject(true)] class
    /// (read with a resolver that allows private members) stores them as that one member. A class
    /// derived from Dictionary itself would be written as a map but read back as a map of objects.
    /// </summary>
    public class InheritableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        protected Dictionary<TKey, TValue> dictionary;

        public InheritableDictionary()
        {
            dictionary = new Dictionary<TKey, TValue>();
        }

        public InheritableDictionary(IEqualityComparer<TKey> comparer)
        {
            dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        public TValue this[TKey key]
        {
            get { return dictionary[key]; }
            set { dictionary[key] = value; }
        }

        [IgnoreMember]
        public ICollection<TKey> Keys
        {
            get { return dictionary.Keys; }
        }

        [IgnoreMember]
        public ICollection<TValue> Values
        {
            get { return dictionary.Values; }
        }

        [IgnoreMember]
        public int Count
        {
            get { return dictionary.Count; }
        }

        [IgnoreMember]
        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            dictionary.Add(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Add(item);
        }

        public void Clear()
        {
            dictionary.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).CopyTo(array, arrayIndex);
        }

        public bool Remove(TKey key)
        {
            return dictionary.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Remove(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
