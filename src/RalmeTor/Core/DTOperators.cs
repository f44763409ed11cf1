/*
 * Comparisons a child node applies to one input against its stored value.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    public enum DTOperators
    {
        None,
        Equal,
        NotEqual,
        GreaterThanOrEqual,
        GreaterThan,
        LessThan,
        LessThanOrEqual,
        Max
    }
}
