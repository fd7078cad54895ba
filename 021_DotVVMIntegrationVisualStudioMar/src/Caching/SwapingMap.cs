/*
 * Keeps two dictionaries so entries not touched for a while drop out. Reads look in future first,
 * then current, copying a current hit into future; Set writes only to future. Every Swap call
 * counts up, and once the count reaches the period the future becomes current and a new empty
 * future starts. With period 3, the third Swap discards every key neither read nor set since the
 * previous rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    public class SwapingMap<TKey, TValue>
    {
        private int swappingCount;
        private readonly Func<int> swappingPeriodGetter;
        private Dictionary<TKey, TValue> future = new Dictionary<TKey, TValue>();
        private Dictionary<TKey, TValue> current = new Dictionary<TKey, TValue>();

        public SwapingMap(Func<int> swappingPeriodGetter)
        {
            this.swappingPeriodGetter = swappingPeriodGetter;
        }

        /// <summary>
        /// A key held in both dictionaries is counted twice.
        /// </summary>
        public int Count => current.Count + future.Count;

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (future.TryGetValue(key, out value))
            {
                return true;
            }
            if (current.TryGetValue(key, out value))
            {
                future[key] = value;
                return true;
            }
            
            return false;
        }

        public void Set(TKey key, TValue value)
        {
            future[key] = value;
        }

        public void Swap()
        {
            swappingCount += 1;
            // The period getter is evaluated on every call, so the period can change between
            // swaps.
            if (swappingCount >= swappingPeriodGetter())
            {
                swappingCount = 0;
                current = future;
                future = new Dictionary<TKey, TValue>(current.Count);
            }
        }
    }
}
