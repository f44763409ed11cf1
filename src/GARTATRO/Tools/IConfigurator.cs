/*
 * Exposes the configuration states for an enum type and applies the one that matches a given
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.Tools
{
    public interface IConfigurator<TEnum>
        where TEnum : struct, System.IComparable, System.IFormattable, System.IConvertible
    {
        IEnumerable<IConfigurationState<TEnum>> States { get; }
        void ApplyState(TEnum p_value);
    }
}
