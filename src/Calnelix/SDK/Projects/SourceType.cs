/*
 * Bit flags for Project, Model and Instance; All combines the three into 7, and Invalid is 0.
 */
namespace Calnelix.SDK.Projects
{
    public enum SourceType
    {
        Invalid = 0,

        Project = 1 << 0,
        Model = 1 << 1,
        Instance = 1 << 2,

        All = Project | Model | Instance
    }
}
