namespace Calnelix.SDK.Projects.External.MeshLab.Core
{
    /// <summary>
    /// A MeshLab filter: the class carries FilterNameAttribute, and its int, float, bool and
    /// BoundedFloat properties become the filter's parameters.
    /// </summary>
    public interface IMeshLabFilter
    {
    }
}
