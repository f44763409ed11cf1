/*
 * Base for project tasks that turns file counts into a progress fraction. Setting Project counts
 * the files in the folder, or the entries in a zip file, and resets the processed count.
 * Subclasses then call IncrementProgress after each file, or AddIntermediateProgress partway
 * through one.
 */
namespace GARTATRO.RuntimeEditor {
    using System.IO;

    using GARTATRO.Tasks;
    using GARTATRO.Tools;


    public abstract class DesktopProjectTask<T> : WorkerTask, IProjectTask
        where T : IDesktopProject
    {
        private int m_filesAmount;
        private int m_filesProcessed;
        private T m_project;


        public string ProjectId { get => m_project.Guid; }

        // Project settings, stored in scriptable otherwise... just project
        // relavant field, paths, name estc
        public T Project {
            get => m_project;
            // A path that is neither a folder nor a file leaves the previous total unchanged.
            // Project must be set before Execute.
            set {
                m_project = value;

                if(Directory.Exists(m_project.Path)) {
                    m_filesAmount = Utility.GetNumberOfFile(m_project.Path);
                } else if(File.Exists(m_project.Path)) {
                    m_filesAmount = (int) Utility.GetNumberOfFileInZip(
                        m_project.Path
                    );
                }
                m_filesProcessed = 0;
            }
        }


        public string Target { get; set; }


        public DesktopProjectManager.ProjectTask TaskMode { get; }


        protected DesktopProjectTask(DesktopProjectManager.ProjectTask p_mode) {
            m_filesAmount = 0;
            m_filesProcessed = 0;
            TaskMode = p_mode;
        }


        /// <summary>
        /// For example, the 3rd file of 10 reports 0.3; a total of zero always reports 0.
        /// </summary>
        protected void IncrementProgress() {
            ++m_filesProcessed;

            if(m_filesAmount != 0) {
                OnTaskProgressChanged((float) m_filesProcessed / m_filesAmount);
            } else {
                OnTaskProgressChanged(0);
            }
        }

        /// <summary>
        /// With 3 files done out of 10 and p_percentage at 0.5, this reports (0.5 + 3) / 10 = 0.35.
        /// </summary>
        protected void AddIntermediateProgress(float p_percentage) {
            if(m_filesAmount != 0) {
                OnTaskProgressChanged(
                    (p_percentage + m_filesProcessed) / m_filesAmount
                );
            } else {
                OnTaskProgressChanged(0);
            }
        }
    }
}
