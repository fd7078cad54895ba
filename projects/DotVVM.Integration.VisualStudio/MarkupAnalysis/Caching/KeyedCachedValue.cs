using System;
using System.Collections.Concurrent;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    /// <summary>
    /// The keyed form of CachedValue&lt;T&gt;: one lazily computed value per key. A null result is
    /// not cached, so the factory runs again on the next call for that key.
    /// </summary>
    public class CachedValue<TKey, TValue> where TValue : class
    {
        private readonly ConcurrentDictionary<TKey, CachedValue<TValue>> values = new ConcurrentDictionary<TKey, CachedValue<TValue>>();

        public TValue GetOrRetrieve(TKey key, Func<TValue> valueFactory)
        {
            return values.GetOrAdd(key, _ => new CachedValue<TValue>()).GetOrRetrieve(valueFactory);
        }

        /// <summary>
        /// Null when nothing is cached for the key.
        /// </summary>
        public TValue TryRetrieve(TKey key)
        {
            return values.TryGetValue(key, out var value) ? value.GetOrRetrieve(() => null) : null;
        }

        public void Set(TKey key, TValue value)
        {
            var cachedValue = new CachedValue<TValue>();
            cachedValue.GetOrRetrieve(() => value);
            values[key] = cachedValue;
        }

        public void ClearCachedValue(TKey key)
        {
            values.TryRemove(key, out _);
        }
    }
}
