/*
 * Helpers that list, parse and step through enum values, wrapping around at the ends of the
 * declared order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class EnumsExtensions
    {
        public static T GetNext<T>(this T iEnum) where T : struct
        {
            List<T> enumValues = GetValues<T>().ToList();
            // Steps through values in Enum.GetValues order. With values A, B and C, GetNext(C)
            // gives (2+1)%3 = 0, which is A. GetPrevious(A) gives (3+0-1)%3 = 2, which is C.
            return enumValues[(enumValues.IndexOf(iEnum) + 1) % enumValues.Count];
        }

        public static T GetPrevious<T>(this T iEnum) where T : struct
        {
            List<T> enumValues = GetValues<T>().ToList();
            return enumValues[(enumValues.Count + enumValues.IndexOf(iEnum) - 1) % enumValues.Count];
        }

        public static IEnumerable<T> GetValues<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static IEnumerable<String> GetNameValues<T>() where T : struct
        {
            return from e in GetValues<T>()
                   select e.ToString();
        }

        public static T Parse<T>(string val) where T : struct
        {
            return (T)Enum.Parse(typeof(T), val);
        }

        public static IEnumerable<T> GetFlags<T>(this T input)
        {
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if ((int)(object)value != 0 && ((Enum)(object) input).HasFlag(value))
                    yield return (T) (object) value;
        }
    }
}
