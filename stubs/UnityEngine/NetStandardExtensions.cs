// Stand-in for the Unity engine's .NET Standard 2.1 profile: members that scripts call on base-library
// types and that .NET Framework 4.8 lacks.
public static class NetStandardStringExtensions
{
    public static string[] Split(this string s, string separator, System.StringSplitOptions options = System.StringSplitOptions.None)
    {
        return s.Split(new[] { separator }, options);
    }
}

namespace System.Collections.Generic
{
    public static class NetStandardExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }

        public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key)) return false;
            dictionary.Add(key, value);
            return true;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }
    }
}

namespace System
{
    // An index from the start or from the end, for list[^1].
    public readonly struct Index
    {
        readonly int m_value;
        public Index(int value, bool fromEnd = false) { m_value = fromEnd ? ~value : value; }
        public int Value => m_value < 0 ? ~m_value : m_value;
        public bool IsFromEnd => m_value < 0;
        public int GetOffset(int length) { return IsFromEnd ? length - Value : Value; }
        public static implicit operator Index(int value) { return new Index(value); }
    }
}

namespace System.Text.RegularExpressions
{
    public static class NetStandardRegexExtensions
    {
        // MatchCollection is an IEnumerable<Match> in .NET Standard 2.1
        public static Match FirstOrDefault(this MatchCollection matches)
        {
            return matches.Count > 0 ? matches[0] : null;
        }
    }
}
