/*
 * Loads values per key on demand and keeps them. The indexer returns a stored value, or runs the
 * async loader and stores the result only when it is not null, so a null result is loaded again on
 * the next lookup. Several IDictionary members throw NotImplementedException. Lookups that must
 * load go through the indexer. BeaconRoomCache keeps one static instance keyed by string, filled
 * from DataStore one key at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriroVan.Models;


namespace BriroVan.Services
{
    public class Cache<TKey, TValue> : IDictionary<TKey, TValue>
    {
        Dictionary<TKey, TValue> cache = new Dictionary<TKey, TValue>();

        Func<TKey, Task<TValue>> loader;

        public Cache(Func<TKey, Task<TValue>> Loader)
        {
            this.loader = Loader;
        }


        public TValue this[TKey key]
        {
            get
            {
                TValue val = default;
                if (cache.TryGetValue(key, out val))
                    return val;
                else
                {
                    // The loader runs on a thread-pool task and is waited on through Result, so
                    // the indexer blocks its caller until loading finishes.
                    val = Task.Run(async () => await loader(key)).Result;
                    if (val != null)
                        cache.Add(key, val);
                    return val;
                }
            }

            set =>  throw new NotImplementedException();
        }

        public ICollection<TKey> Keys => throw new NotImplementedException();

        public ICollection<TValue> Values => throw new NotImplementedException();

        public int Count => cache.Count;

        public bool IsReadOnly => true;

        public void Add(TKey key, TValue value) => throw new NotImplementedException();

        public void Add(KeyValuePair<TKey, TValue> item) => throw new NotImplementedException();

        public void Clear() => cache.Clear();

        /// <summary>
        /// Only the key of the pair is checked; its value is ignored.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) => cache.ContainsKey(item.Key);

        public bool ContainsKey(TKey key) => cache.ContainsKey(key);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => throw new NotImplementedException();

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => cache.GetEnumerator();

        public bool Remove(TKey key) => cache.Remove(key);

        public bool Remove(KeyValuePair<TKey, TValue> item) => cache.Remove(item.Key);

        /// <summary>
        /// TryGetValue and ContainsKey read stored entries only and never call the loader, so a key
        /// not yet loaded reports false.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value) => cache.TryGetValue(key, out value);

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
    }


    public class BeaconRoomCache
    {
        static Cache<string, List<ResourceItemList>> roomcache = new Cache<string, List<ResourceItemList>>(GetAsync);

        public static List<ResourceItemList> Get(string key)
        {
            return roomcache[key];
        }

        static async Task<List<ResourceItemList>> GetAsync(string key)
        {
            // The key is passed as a one-element array, with null as the first argument.
            return await DataStore.GetBthResourcesItemsAsync(null, new string[] { key } );
        }

        public static void Clear()
        {
            roomcache.Clear();
        }
    }

}
