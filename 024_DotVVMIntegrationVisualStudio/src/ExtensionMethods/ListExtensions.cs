/*
 * Appends a sequence to any IList, with List's bulk AddRange when possible and one Add per item
 * otherwise.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class ListExtensions
	{
		public static void AddRange<T>(this IList<T> ilist, IEnumerable<T> range)
		{
			if (ilist is List<T> list)
			{
				list.AddRange(range);
				return;
			}
			foreach (var item in range)
			{
				ilist.Add(item);
			}
		}

	}
}
