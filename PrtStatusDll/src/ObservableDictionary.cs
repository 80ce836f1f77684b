/*
 * Holds entries in a private Dictionary and tells listeners of each change only after it has taken
 * effect; enumeration reads the dictionary directly and raises nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PrtStatusDll
{
    /// <summary>
    /// A dictionary that raises CollectionChanged for each entry added or removed.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
    {
        private readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => dict.Count;

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here, before any event is raised.
            dict.Add(key, value);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value)));
        }

        public bool Remove(TKey key)
        {
            TValue value;
            // The value is read before removal so the Remove event can carry the whole pair; a
            // missing key gives false and no event.
            if (!dict.TryGetValue(key, out value)) return false;
            dict.Remove(key);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => dict.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
