/*
 * Caches one reference value built on first demand with double-checked locking, and volatile makes
 * a published value visible to other threads. A factory that returns null leaves the cache empty,
 * so the factory runs again. ClearCachedValue empties the cache so the next call rebuilds the
 * value.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    public class CachedValue<T> where T : class
    {
        private object locker = new object();
        private volatile T cache;

        public T GetOrRetrieve(Func<T> valueFactory)
        {
            if (cache == null)
            {
                lock (locker)
                {
                    if (cache == null)
                    {
                        cache = valueFactory();
                    }
                }
            }

            return cache;
        }

        public void ClearCachedValue()
        {
            lock (locker)
            {
                cache = null;
            }
        }
    }
}
