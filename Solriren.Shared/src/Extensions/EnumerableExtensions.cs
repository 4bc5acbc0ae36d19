namespace Solriren.Shared.Extensions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Static class for iEnumerable based additions.
    /// </summary>
    public static class EnumerableExtensions
    {
        #region IEnumerable<T> extensions

        /// <summary>
        /// Perform an action for each T in the IEnumerable of type T.
        /// </summary>
        /// <typeparam name="T">Type of object for iEnumerable to iterate over</typeparam>
        /// <param name="enumerable">IEnumerable of type T to be iterated over</param>
        /// <param name="action">Action to be performed on each iteration of T.</param>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // Runs eagerly. A null source throws on enumeration, and an exception from the action
            // stops the loop with earlier items already processed.
            foreach (var item in enumerable)
            {
                action(item);
            }
        }

        #endregion
    }
}
