// Stand-in for Microsoft.Practices.ObjectBuilder2.EnumerableExtensions of Unity 2-4: the two helpers VBECS calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Calls the action on each item, in order
        /// </summary>
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (var item in sequence)
            {
                action(item);
            }
        }

        /// <summary>
        /// Joins the items' strings with the separator
        /// </summary>
        public static string JoinStrings<TItem>(this IEnumerable<TItem> sequence, string separator)
        {
            return string.Join(separator, sequence);
        }
    }
}
