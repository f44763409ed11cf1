/*
 * A labeled item that can be both selected and activated.
 */
namespace GARTATRO.Utility.Data
{
    public interface IData : IItem, ISelectable<IData>, IActivatable<IData>
    {
        string Label { get; }
    }
}
