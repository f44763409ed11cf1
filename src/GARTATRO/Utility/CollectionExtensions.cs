/*
 * Small LINQ-style helpers for sequences, lists and arrays. ContainsAny and IndexOfFirst copy
 * their input with ToArray or ToList before searching, so a lazy source is enumerated in full.
 * Replace uses IndexOfFirst to find its target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARTATRO.Utility
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// An empty p_test counts as a match, so ContainsAny with an empty test returns true.
        /// Otherwise each test item is looked up with List.Contains using default equality, and the
        /// search stops at the first hit.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> p_self, IEnumerable<T> p_test)
        {
            var l_enum = p_test as T[] ?? p_test.ToArray();
            if (l_enum.Length == 0)
                return true;

            var l_target = p_self.ToList();
            foreach (var item in l_enum)
            {
                if (l_target.Contains(item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the position of the first element that satisfies p_predicate, or -1 when none
        /// does or the sequence is empty.
        /// </summary>
        public static int IndexOfFirst<T>(this IEnumerable<T> p_self, Func<T, bool> p_predicate)
        {
            var l_collec = p_self.ToList();
            for (var i = 0; i < l_collec.Count; i++)
            {
                if (p_predicate(l_collec[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Replaces only the first element equal to oldValue, lazily through Select: {1, 2,
        /// 1}.Replace(1, 9) yields {9, 2, 1}. A null element makes v.Equals throw.
        /// </summary>
        public static IEnumerable<T> Replace<T>(this IEnumerable<T> array, T oldValue, T newValue)
        {
            int index = array.IndexOfFirst(v => v.Equals(oldValue));
            if (index >= 0)
                return array.Select((o, i) => i == index ? newValue : o);
            else
                return array;
        }

        public static void Set<T>(this List<T> self, T value)
        {
            self.Clear();
            self.Add(value);
        }

        /// <summary>
        /// Doubles the filled prefix on each pass. After setting self[0], it copies [0, i) to [i,
        /// 2i) for i = 1, 2, 4 and so on while i ≤ Length/2, and a last copy fills the rest. For
        /// Length 5, the passes at i = 1 and i = 2 fill indexes 1 to 3, and the final copy fills
        /// index 4.
        /// </summary>
        public static void Fill<T>(this T[] self, T value)
        {
            if (self.Length == 0)
                return;

            self[0] = value;
            int i;
            var len = self.Length / 2;
            for (i = 1; i <= len; i <<= 1)
            {
                Array.Copy(self, 0, self, i, i);
            }
            Array.Copy(self, 0, self, i, self.Length - i);
        }

        /// <summary>
        /// Runs action on every element right away and returns the same sequence, so whoever
        /// consumes the result enumerates a lazy source a second time.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> array, Action<T> action)
        {
            foreach (var element in array)
            {
                action(element);
            }

            return array;
        }

        public static void Swap<T>(this List<T> self, int index1, int index2)
        {
            var tempValue = self[index1];
            self[index1] = self[index2];
            self[index2] = tempValue;
        }
    }
}
