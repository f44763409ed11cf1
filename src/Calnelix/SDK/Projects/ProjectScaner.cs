/*
 * Finds projects and job instances on disk and links each instance to its project by ID. Callers
 * register folders with AddSource and then call ScanSource. Each immediate subdirectory of a
 * source is classified by which marker file it contains and loaded as a Project or an Item.
 * Subdirectories are handed to ParallelForEach, and every update to the shared sets and the ID
 * dictionary happens under _lock. Projects and instances may be found in either order: a new
 * project collects instances already seen, and a new instance attaches itself to a project already
 * seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.ConfigurationItem;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.CSharp.Extensions;

namespace Calnelix.SDK.Projects
{
    public class ProjectScaner
    {
        /// <summary>
        /// Guards _projects, _instances and _scanResults.
        /// </summary>
        private object _lock = new object();
        readonly HashSet<ScanProject> _projects = new HashSet<ScanProject>();
        readonly HashSet<ScanInstance> _instances = new HashSet<ScanInstance>();
        /// <summary>
        /// One ID space shared by projects and instances. It is used both to match instances to
        /// projects and to detect projects with the same ID.
        /// </summary>
        readonly Dictionary<Guid, ScanResult> _scanResults = new Dictionary<Guid, ScanResult>();
        readonly HashSet<FolderSource> _sources = new HashSet<FolderSource>();

        /// <summary>
        /// Both properties return a copy taken under the lock, so callers can enumerate it while a
        /// scan is running.
        /// </summary>
        public IEnumerable<ScanProject> Projects { get { lock (_lock) { return _projects.ToArray(); } } }
        public IEnumerable<ScanInstance> Instances { get { lock (_lock) { return _instances.ToArray(); } } }


        /// <summary>
        /// The duplicate check is an exact, case-sensitive string comparison. A repeated path keeps
        /// the source type it was first added with.
        /// </summary>
        public void AddSource(string path, SourceType type = SourceType.All)
        {
            if (_sources.Any(s => s.Path.Equals(path)))
                return;
            _sources.Add(new FolderSource(path, type));
        }

        public void ScanSource()
        {
            // Sources are scanned one after another. Results build up across calls, because
            // nothing is ever cleared.
            _sources.ForEach(ScanSource);
        }

        private void ScanSource(FolderSource src)
        {
            // EnumerateDirectories lists only direct children, so deeper folders are not examined.
            Directory.EnumerateDirectories(src.Path).ParallelForEach(d => AnalyseDirectory(src, d));
        }

        private void AnalyseDirectory(FolderSource src, string path)
        {
            // Targets are tried in list order, so a folder that contains both marker files counts
            // as a project.
            var type = ProjectTarget.GetType(path, src.Targets);

            switch (type)
            {
                case SourceType.Project:

                    Project project;
                    if (!Project.TryToLoad(path, out project))
                        break;

                    lock (_lock)
                    {
                        // A later project with the same ID is added to the first one's
                        // DuplicatesProjects and is not added to _projects.
                        if (_scanResults.ContainsKey(project.Infos.ID))
                        {
                            ((ScanProject)_scanResults[project.Infos.ID]).DuplicatesProjects.Add(project);
                            break;
                        }

                        var scanPro = new ScanProject(project);
                        _scanResults.Add(scanPro.Id, scanPro);

                        // Attaches instances found before this project. Instances found later
                        // attach themselves through AddInstence.
                        _instances.Where(i => i.Item.Infos.ProjectID == scanPro.Id).ForEach(i => scanPro._instances.Add(i));
                       
                        _projects.Add(scanPro);
                        // The first project is added to its own list, so HasDuplicates becomes
                        // true only once a second copy is found.
                        scanPro.DuplicatesProjects.Add(scanPro.Project);
                    }
                    break;
                case SourceType.Instance:

                    Item ins;
                    if (!Item.TryToLoad(path, out ins))
                        break;

                    var nifo = new ScanInstance(ins);

                    lock (_lock)
                    {

                        _instances.Add(nifo);

                        ScanResult result;
                        // The instance is attached only if its project was already found.
                        // Otherwise the project case collects it when that project appears.
                        if (_scanResults.TryGetValue(ins.Infos.ProjectID, out result))
                        {
                            (result as ScanProject).AddInstence(nifo);
                        }

                        // A job ID already there or matching a project ID is not added again.
                        if (!_scanResults.ContainsKey(nifo.Id))
                            _scanResults.Add(nifo.Id, nifo);
                    }

                    break;


                // GetType returns only a target's SourceType or Invalid, so this branch is reached
                // only if a target carries some other value.
                default:
                    throw new Exception($"Invalid source type  : {type}");
                case SourceType.Invalid:
                    break;
            }
        }
    }

    /// <summary>
    /// Base for scan results, holding a path and an ID. As an IEqualityComparer, it treats two
    /// results as equal when their IDs match, ignoring the path.
    /// </summary>
    public abstract class ScanResult : IEqualityComparer<ScanResult>
    {
        public readonly string Path;
        public readonly Guid Id;

        protected ScanResult(string path, Guid id)
        {
            Path = path;
            // An empty ID is replaced with a new random one, so results without an ID never match
            // each other or any project.
            Id = id != Guid.Empty ? id : Guid.NewGuid();
        }

        public bool Equals(ScanResult x, ScanResult y)
        {
            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(ScanResult obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    public class ScanProject : ScanResult
    {
        public readonly Project Project;
        public List<Project> DuplicatesProjects { get; internal set; } = new List<Project>();
        /// <summary>
        /// The count includes the original: a project found once gives 1, and one duplicate gives
        /// 2.
        /// </summary>
        public bool HasDuplicates => DuplicatesProjects.Count >= 2;

        /// <summary>
        /// Filled under the scanner's lock in AnalyseDirectory and under this object's own lock in
        /// AddInstence.
        /// </summary>
        public readonly HashSet<ScanInstance> _instances = new HashSet<ScanInstance>();
        public IEnumerable<ScanInstance> Instances { get { return _instances; } }
        private object _lock = new object();

        public ScanProject(Project project) : base(project.DirectoryProjectPath, project.Infos.ID)
        {
            Project = project;
        }

        public override string ToString()
        {
            // Example: a project with three instances prints as its root folder name followed by
            // (3).
            return $"{Project.RootFolderName} ({_instances.Count})";
        }

        internal void AddInstence(ScanInstance instance)
        {
            lock (_lock)
            {
                _instances.Add(instance);
            }
        }
    }

    public class ScanInstance : ScanResult
    {
        public ScanInstance(Item instance) : base(instance.DirectoryProjectPath, instance.Infos.ID)
        {
            Item = instance;
        }

        public readonly Item Item;

        public override string ToString()
        {
            // An instance without a root folder name prints as an empty string.
            return Item.RootFolderName ?? "";
        }
    }

    class ProjectTarget
    {
        /// <summary>
        /// Order matters: GetType returns the first target whose file exists, so Project is checked
        /// before Instance.
        /// </summary>
        static List<ProjectTarget> _targets = new List<ProjectTarget>()
                                              {
                                                  new ProjectTarget(SourceType.Project, typeof(ProjectInfos)),
                                                  new ProjectTarget(SourceType.Instance, typeof(ItemInfos))
                                              };

        internal static List<ProjectTarget> GetTargets(SourceType srcs)
        {
            // Keeps, in list order, the targets whose type is among the flags that GetFlags
            // reports for srcs.
            return _targets.Where(s => srcs.GetFlags().Contains(s.SourceType)).ToList();
        }

        public static SourceType GetType(string path)
        {
            return GetType(path, _targets);
        }

        public static SourceType GetType(string path, List<ProjectTarget> targets)
        {
            foreach (var projectTarget in targets)
            {
                if (projectTarget.IsValid(path))
                {
                    return projectTarget.SourceType;
                }
            }
            return SourceType.Invalid;
        }

        public ProjectTarget(SourceType sourceType, Type type)
        {
            SourceType = sourceType;
            // The marker file path comes from the infos type's
            // RepositoryElementAttribute.ModulePath and is relative to the scanned folder.
            FileTaget = type.GetAttribute<RepositoryElementAttribute>().ModulePath;
        }

        public SourceType SourceType { get; private set; }

        public string FileTaget { get; private set; }

        public bool IsValid(string path)
        {
            // A folder qualifies when the marker file exists inside it. The file is not opened
            // here.
            return File.Exists(Path.Combine(path, FileTaget));
        }
    }

    /// <summary>
    /// A scan root paired with the targets chosen by its SourceType. Targets is computed once, in
    /// the constructor.
    /// </summary>
    public class FolderSource : IEqualityComparer<FolderSource>
    {
        public SourceType SourceType { get; private set; } = SourceType.All;

        public FolderSource(string path, SourceType sourceType)
        {
            Path = path;
            SourceType = sourceType;
            Targets = ProjectTarget.GetTargets(SourceType);
        }

        internal List<ProjectTarget> Targets { get; private set; }
        public string Path { get; private set; }

        #region Implementation of IEqualityComparer<in FolderSource>

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        /// <param name="x">The first object of type <paramref name="T"/> to compare.</param><param name="y">The second object of type <paramref name="T"/> to compare.</param>
        public bool Equals(FolderSource x, FolderSource y)
        {
            // Two sources compare equal when their paths match exactly.
            return x.Path.Equals(y.Path);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param><exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
        public int GetHashCode(FolderSource obj)
        {
            return Path.GetHashCode();
        }

        #endregion
    }
}
