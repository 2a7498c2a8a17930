using System;
using System.Collections.Generic;
using System.Linq;

namespace Sfb.Shared.Common
{
    /// <summary>
    /// Extension methods for collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Runs the action for each item.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items.</param>
        /// <param name="action">The action.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Determines whether the collection is null or has no items.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items.</param>
        /// <returns><c>true</c> if the collection is null or empty; otherwise, <c>false</c>.</returns>
        public static bool IsNullOrEmptyCollection<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
