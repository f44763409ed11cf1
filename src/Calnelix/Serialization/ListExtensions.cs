using System.Collections.Generic;

namespace Calnelix.Serialization
{
    /// <summary>
    /// Extensions for Lists and Dictionaries
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Get the value denoted by key. If no such value exists, return default(value) ie null
        /// </summary>
        public static Value GetValueOrDefault<Key, Value>(this Dictionary<Key, Value> dictionary, Key key)
        {
            Value value;
            // default(Value) is null for reference types and zero for value types, so a stored
            // default cannot be told apart from a missing key.
            return dictionary.TryGetValue(key, out value) ? value : default(Value);
        }
    }
}
