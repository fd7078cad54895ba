/*
 * Adds items from a sequence to any IList, using List's own bulk AddRange when possible and
 * item-by-item adds otherwise.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> ilist, IEnumerable<T> range) 
        {
            if (ilist is List<T> l) l.AddRange(range);
            else
                foreach (var item in range)
                    ilist.Add(item);
        }
    }
}
