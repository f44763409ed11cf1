/*
 * Describes one configuration state named by an enum value, listing which keys are visible, the
 * color for each key and which keys are interactable.
 */
using System.Collections.Generic;
using GARTATRO.Tools.Data;

namespace GARTATRO.Tools
{
    public interface IConfigurationState<TEnum>
        where TEnum : struct, System.IComparable, System.IFormattable, System.IConvertible
    {
        TEnum State { get; }
        IEnumerable<string> Visible { get; }
        IEnumerable<KeyColorPair> Color { get; }
        IEnumerable<string> Interactable { get; }
    }
}
