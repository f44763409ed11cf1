/*
 * Sets display options in the project's module display-mode configuration: multiple displays,
 * screen resolution and radar. Each property is write-only and saves the configuration right after
 * the value is assigned, so every assignment is written out on its own.
 */
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using System;

namespace Calnelix.SDK.Projects.Importers
{
    public class DisplayConfigGenerator : IDisposable
    {
        Project _project;
        ModuleDisplayModeConfigFile _displayModeConfig;

        public DisplayConfigGenerator(Project proj)
        {
            _project = proj;

            _displayModeConfig = _project.GetConfigFor<ModuleDisplayModeConfigFile>(true);
        }

        /// <summary>
        /// Both branches store the incoming value unchanged before saving.
        /// </summary>
        public bool MultipleDisplay
        {
            set
            {
                if (value)
                {
                    _displayModeConfig.MultipleDisplays = true;
                }
                else
                {
                    _displayModeConfig.MultipleDisplays = false;
                }
                Save();
            }
        }

        /// <summary>
        /// The resolution is assigned to the config and then saved in the same setter.
        /// </summary>
        public Vector2XML ScreenResolution
        {
            set
            {
                _displayModeConfig.ScreenResolution = value;
                Save();
            }
        }

        public bool Radar
        {
            set
            {
                _displayModeConfig.EnableRadar = value;
                Save();
            }
        }

        /// <summary>
        /// Each setter calls this, so setting all three properties saves three times.
        /// </summary>
        void Save()
        {
            _displayModeConfig.Save();
        }

        public void Dispose()
        {
        }
    }
}
