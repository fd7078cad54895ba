/*
 * Lazily computes one reference-type value from an async factory and holds it until cleared. A
 * semaphore admits one creator at a time, and the null check is repeated inside the lock so
 * waiting callers reuse a value that was just built. ClearAsync resets the value under the same
 * semaphore.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class AsyncCache<T>
        where T : class
    {
        private SemaphoreSlim lockObject = new SemaphoreSlim(1);
        private volatile T cache;

        public Guid CacheId { get; } = Guid.NewGuid();

        public async Task<T> GetOrCreateAsync(Func<Task<T>> asyncValueFactory)
        {
            if (cache == null)
            {
                await lockObject.WaitAsync();
                try
                {
                    // Another caller may have filled the cache while this one waited. If the
                    // factory throws or returns null, the cache stays null and the next call runs
                    // the factory again.
                    if (cache == null)
                    {
                        T result = await asyncValueFactory();

                        this.cache = result;
                    }
                }
                finally
                {
                    lockObject.Release();
                }
            }

            return this.cache;
        }

        public async Task ClearAsync()
        {
            await lockObject.WaitAsync();

            this.cache = null;

            lockObject.Release();
        }
    }
}
