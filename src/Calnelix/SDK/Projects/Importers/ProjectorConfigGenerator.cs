/*
 * Changes projector display settings in the project's ModuleDisplayModeConfigFile. The file is
 * fetched once in the constructor, and every setter writes its values straight into
 * ProjectorConfiguration and saves at once. Callers therefore need no separate save step, but each
 * call writes the whole file again.
 */
using Calnelix.SDK.Projects.Configurations;
using System;

namespace Calnelix.SDK.Projects.Importers
{
    public class ProjectorConfigGenerator : IDisposable
    {
        private Project _project;
        private ModuleDisplayModeConfigFile _displayModeConfig;

        public ProjectorConfigGenerator(Project proj)
        {
            _project = proj;

            _displayModeConfig = _project.GetConfigFor<ModuleDisplayModeConfigFile>(true);
        }

        /// <summary>
        /// Defaults enable the stationary manager with threshold 30, delay 0.3 and distance 2000;
        /// all four values are written even when only one changes.
        /// </summary>
        public void SetStationnaryManager(bool enableStationnary = true, float threshold = 30f, float delay = 0.3f, float distance = 2000f)
        {
            _displayModeConfig.ProjectorConfiguration.EnableStationnaryManager = enableStationnary;
            _displayModeConfig.ProjectorConfiguration.StationnaryManager.Threshold = threshold;
            _displayModeConfig.ProjectorConfiguration.StationnaryManager.Delay = delay;
            _displayModeConfig.ProjectorConfiguration.StationnaryManager.Distance = distance;
            Save();
        }

        /// <summary>
        /// Calling this with no arguments turns the occlusion test off and resets epsilon to 50.
        /// </summary>
        public void SetOccultationTestParameters(bool enableOccultationTest = false, float occultationEpsilon = 50f)
        {
            _displayModeConfig.ProjectorConfiguration.EnableOcclusionTest = enableOccultationTest;
            _displayModeConfig.ProjectorConfiguration.OcclusionEpsilon = occultationEpsilon;
            Save();
        }

        /// <summary>
        /// Defaults enable the distance test with a 1000 to 2500 range; no check enforces min below
        /// max.
        /// </summary>
        public void SetDistanceTestParameters(bool enableDistanceTest = true, float projectorMinDist = 1000f, float projectorMaxDist = 2500f)
        {
            _displayModeConfig.ProjectorConfiguration.EnableDistanceTest = enableDistanceTest;
            _displayModeConfig.ProjectorConfiguration.ProjectorMinDist = projectorMinDist;
            _displayModeConfig.ProjectorConfiguration.ProjectorMaxDist = projectorMaxDist;
            Save();
        }

        /// <summary>
        /// Write-only property, so the current frame setting cannot be read back through this
        /// class.
        /// </summary>
        public bool Frame { set { _displayModeConfig.ProjectorConfiguration.EnableFrame = value; Save(); } }

        private void Save()
        {
            _displayModeConfig.Save();
        }

        /// <summary>
        /// Holds nothing to release; saving already happened in each setter.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
