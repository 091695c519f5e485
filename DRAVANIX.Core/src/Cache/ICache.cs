/*
 * Contract for a string-keyed cache: add with optional sliding expiration, read typed or untyped,
 * remove one or all entries.
 */
using System;

namespace DRAVANIX.Core.Cache
{
    public interface ICache
    {
        void Add<T>(string key, T value);
        void Add<T>(string key, T value, TimeSpan slidingExpiration);
        T Get<T>(string key);
        object Get(string key);
        void Remove(string key);
        void RemoveAll();
    }
}
