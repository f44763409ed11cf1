/*
 * Records addon types in the project's addon configuration, which is fetched once in the
 * constructor and kept for the object's lifetime. Each Add method registers one addon type.
 * AddAddons registers the types from a list in order, and RemoveAddons erases every stored item.
 */
using Calnelix.SDK.Projects.Addons;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using System;
using System.Collections.Generic;

namespace Calnelix.SDK.Projects.Importers
{
    public class AddonsGenerator : IDisposable
    {
        Project _project;
        /// <summary>
        /// Every Add and Remove call on this instance changes this one config object.
        /// </summary>
        AddonConfigFile _addonConfig;

        public AddonsGenerator(Project proj)
        {
            _project = proj;

            //Use to store Addons 
            _addonConfig = _project.GetConfigFor<AddonConfigFile>(true);
        }

        public void AddVideoRecording()
        {
            _addonConfig.AddAddon<AddonVideoRecording>();
        }

        public void AddPoseServer()
        {
            _addonConfig.AddAddon<AddonPoseServer>();
        }

        public void AddReporting()
        {
            _addonConfig.AddAddon<AddonReporting>();
        }

        public void AddCADViews()
        {
            _addonConfig.AddAddon<AddonCADViewInfo>();
        }

        /// <summary>
        /// Types are added one at a time in list order; a null list throws when the loop starts.
        /// </summary>
        public void AddAddons(List<Type> addons)
        {
            foreach (Type addon in addons)
            {
                _addonConfig.AddAddon(addon);
            }
        }

        /// <summary>
        /// Clears all addon entries in the config, including ones that existed before this instance
        /// was created.
        /// </summary>
        public void RemoveAddons()
        {
            _addonConfig.EraseItems();
        }

        void Save()
        {
            _addonConfig.Save();
        }

        public void Dispose()
        {
        }
    }
}
