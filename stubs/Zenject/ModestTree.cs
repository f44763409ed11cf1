// Stand-in for ModestTree, Zenject's utility namespace: the LINQ helpers the application calls.
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> p_enumerable) => !p_enumerable.Any();
    }
}
