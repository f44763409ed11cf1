using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calnelix.SDK.CSharp.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Runs the action on the items in parallel and returns when all are done.
        /// </summary>
        public static void ParallelForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            Parallel.ForEach(items, action);
        }
    }
}
