/*
 * Identifier and filesystem path that tasks read from a project.
 */
namespace GARTATRO.RuntimeEditor {
    public interface IDesktopProject {
        public string Guid { get; }
        public string Path { get; }
    }
}
