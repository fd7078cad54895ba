namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    /// <summary>
    /// Swaping concurrent dictionary. Adds new entries to the future dictionary. When a value is
    /// not found in the future dictionary, it is looked up in the current dictionary and the found value gets copied
    /// to the future dictionary. When the client increments the counter (by calling Swap method) often enough,
    /// the current dictionary is dropped and the future dictionary takes its place.
    /// </summary>
    public class SwapingMap<TKey, TValue>
    {
        /// <summary>
        /// The swapping count
        /// </summary>
        private int swappingCount;

        /// <summary>
        /// The future
        /// </summary>
        private ConcurrentDictionary<TKey, TValue> future = new ConcurrentDictionary<TKey, TValue>();

        /// <summary>
        /// The current
        /// </summary>
        private ConcurrentDictionary<TKey, TValue> current = new ConcurrentDictionary<TKey, TValue>();

        /// <summary>
        /// The swapping period getter
        /// </summary>
        private readonly Func<int> swappingPeriodGetter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapingMap{TKey, TValue}" /> class.
        /// </summary>
        public SwapingMap(Func<int> swappingPeriodGetter)
        {
            // The period is read on every Swap call, so a changed value takes effect on the next
            // call.
            this.swappingPeriodGetter = swappingPeriodGetter;
        }

        /// <summary>
        /// Number of keys
        /// </summary>
        public int Count => current.Count + future.Count;

        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (future.TryGetValue(key, out value))
            {
                // we found the entry, we don't need to move
                return true;
            }

            // we didn't find the entry, let try to look for it in the current
            if (current.TryGetValue(key, out value))
            {
                // we found it, put it to the future too.
                // we don't care about concurrency issues here, since if we overwrite some values there
                // it doesn't matter too much. We will simply recalculate some values.
                future[key] = value;
                // Entries survive a swap only if they were read or set since the last one.
                // Anything left only in current is dropped with it.
                return true;
            }
            
            // entry not found
            value = default;
            return false;
        }

        /// <summary>
        /// Sets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Set(TKey key, TValue value)
        {
            // An entry that is never read again is gone after period + 1 to 2 × period Swap calls,
            // e.g. 4 to 6 calls with period 3.
            future[key] = value;
        }

        /// <summary>
        /// Drops the current dictionary and moves future to current
        /// </summary>
        public void Swap()
        {
            // A period of 1 or less swaps on every call.
            if (++swappingCount >= swappingPeriodGetter())
            {
                swappingCount = 0;
                current = future;
                // Concurrency level 4, with the initial capacity set to the number of entries
                // carried over.
                future = new ConcurrentDictionary<TKey, TValue>(4, current.Count);
            }
        }
    }
}
