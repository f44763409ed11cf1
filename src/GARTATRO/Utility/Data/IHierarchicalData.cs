/*
 * A labeled tree node with a path, a settable parent and child nodes, selectable and activatable
 * like other items.
 */
namespace GARTATRO.Utility.Data
{
    public interface IHierarchicalData : IItem, ISelectable<IHierarchicalData>, IActivatable<IHierarchicalData>
    {
        string Label { get; }
        string Path { get; }
        IHierarchicalData Parent { get; set; }
        IHierarchicalData[] Children { get; }
    }
}
