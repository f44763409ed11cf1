/*
 * Null-tolerant helpers for lists, sequences and dictionaries. For a null list they return false
 * or do nothing rather than throw; GetValueOrDefault is the one exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> lst)
        {
            return lst == null || !lst.Any();
        }

        public static bool IsValidIndex<T>(this IEnumerable<T> lst, int index)
        {
            if (lst == null)
                return false;
            // Count() may enumerate the whole sequence when it is not a collection.
            return index >= 0 && index < lst.Count();
        }

        public static void ClearIfNotNull<T>(this List<T> lst)
        {
            if (lst != null)
                lst.Clear();
        }

        public static bool IsIndexAvailable<T>(this List<T> iList, int iIndex)
        {
            if (iList == null) return false;
            if (iIndex < 0) return false;
            if (iIndex >= iList.Count) return false;
            return true;
        }

        public static bool AddSingle<T>(this List<T> iList, T item)
        {
            if (iList == null)
                return false;
            // Uses the element's equality, so an equal but distinct instance counts as already
            // present.
            if (iList.Contains(item))
                return false;
            iList.Add(item);
            return true;
        }

        public static Value GetValueOrDefault<Key, Value>(this Dictionary<Key, Value> dictionary, Key key)
        {
            Value val;
            val = default(Value);
            // TryGetValue sets val to the default when the key is missing; a null key still
            // throws.
            dictionary.TryGetValue(key, out val);
            return val;
        }

        public static void Replace<T>(this List<T> iList, T item, T newItem)
        {
            if (iList == null)
                return;
            if (!iList.Contains(item))
                return;
            // Only the first matching occurrence is replaced.
            var index = iList.IndexOf(item);
            iList[index] = newItem;
        }        
    }
}
