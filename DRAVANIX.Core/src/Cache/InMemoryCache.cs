using System;
using System.Linq;
using System.Runtime.Caching;

namespace DRAVANIX.Core.Cache
{
    /// <summary>
    /// In memory cache
    /// </summary>
    public class InMemoryCache : ICache
    {
        /// <summary>
        /// Add <key,value> pair to MemoryCache
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        public void Add<T>(string key, T value)
        {
            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
            // Applies only when the key is new; the expiry is twenty days from the time of adding.
            cacheItemPolicy.AbsoluteExpiration = DateTimeOffset.Now.AddDays(20);

            // Replacing through the indexer drops the policy above, so an existing key gets no
            // twenty-day expiry.
            if (MemoryCache.Default[key] != null)
            {
                // A null value would make the indexer throw, because MemoryCache does not store
                // null.
                MemoryCache.Default[key] = value;
            }
            else
            {
                MemoryCache.Default.Add(key, value, cacheItemPolicy, null);
            }
        }

        /// <summary>
        /// Add <key,value> pair to MemoryCache with sliding expiration
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        /// <param name="slidingExpiration">slidingExpiration</param>
        public void Add<T>(string key, T value, TimeSpan slidingExpiration)
        {
            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
            // Used for new keys and for existing keys alike; an existing key is replaced with this
            // sliding expiration.
            cacheItemPolicy.SlidingExpiration = slidingExpiration;

            if (MemoryCache.Default[key] != null)
            {
                MemoryCache.Default.Set(key, value, cacheItemPolicy, null);
            }
            else
            {
                MemoryCache.Default.Add(key, value, cacheItemPolicy, null);
            }
        }

        /// <summary>
        /// Generic Get from Memory Cache
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="key">key</param>
        /// <returns>object</returns>
        public T Get<T>(string key)
        {
            // A missing key gives null, which throws for a value type T; a wrong stored type
            // throws InvalidCastException.
            return (T)this.Get(key);
        }

        /// <summary>
        /// Get from Memory Cache
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>object</returns>
        public object Get(string key)
        {
            return MemoryCache.Default.Get(key, null);
        }

        /// <summary>
        /// Remove from Memory Cache
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>object</returns>
        public void Remove(string key)
        {
            MemoryCache.Default.Remove(key, null);
        }

        /// <summary>
        /// Remove all items from Memory Cache
        /// </summary>
        public void RemoveAll()
        {
            // Keys are copied with ToList first, so removing entries does not change the sequence
            // being walked.
            foreach (string cacheKey in MemoryCache.Default.Select(item => item.Key).ToList())
            {
                MemoryCache.Default.Remove(cacheKey, null);
            }
        }
    }
}
