using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Lookups scan the list linearly, so each access costs O(n) in the entry count.
    /// </summary>
    [Serializable]
    public class SerializableDict<TKey,TValue>
    {
        [Serializable]
        public class KeyValueEntry
        {
            public TKey key;
            public TValue value;
            public KeyValueEntry(TKey key, TValue value)
            {
                this.key = key;
                this.value = value;
            }
        }

        [SerializeField]
        public List<KeyValueEntry> entries;

        public TValue this[TKey key]
        {
            get
            {
                // lookup the index in the list and read the corresponding value
                int i = IndexOfKey(key);
                if (i >= 0)
                    return entries[i].value;

                // A missing key logs a warning and returns default instead of throwing.
                Debug.LogWarning("Returning default for: " + key);
                return default;
            }
            set
            {
                // lookup the index and remove old value
                int i = IndexOfKey(key);
                // An existing key is removed and re-added at the end, so setting a key changes
                // entry order.
                if (i >= 0)
                    entries.RemoveAt(i);

                // add new key-value-pair
                entries.Add(new KeyValueEntry(key, value));
            }
        }

        public int IndexOfKey(TKey key)
        {
            // loop over all entries and find index for key
            int index = 0;
            foreach (KeyValueEntry entry in entries)
            {
                // Uses the type's default equality, so null keys compare equal to each other.
                if (EqualityComparer<TKey>.Default.Equals(entry.key, key))
                    return index;
                
                index++;
            }

            return -1;
        }

        public bool ContainsKey(TKey key)
        {
            // check if index exists to determine if key is contained
            return IndexOfKey(key) >= 0;
        }

        public int Count => entries.Count();
    }    
}
