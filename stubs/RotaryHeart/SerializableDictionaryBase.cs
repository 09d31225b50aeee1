// Stand-in for RotaryHeart's SerializableDictionary (RotaryHeart.Lib.SerializableDictionary): a dictionary that the
// engine serializes as a field, so Instantiate copies its entries.
using System;
using System.Collections;
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    [Serializable]
    public class SerializableDictionaryBase<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();

        public TValue this[TKey key] { get => entries[key]; set => entries[key] = value; }
        public bool ContainsKey(TKey key) => entries.ContainsKey(key);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => entries.GetEnumerator();
    }
}
