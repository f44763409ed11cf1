/*
 * Repository subtype for a job folder whose ItemInfos carries a name, its own ID and the ID of its
 * project. A new item gets its infos through GetConfigFor and a fresh ID. An existing folder is
 * opened through TryToLoad, which builds an empty Item and runs InternalLoad, so a failure returns
 * false instead of throwing.
 */
using System;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.ConfigurationItem;
using Calnelix.SDK.Projects.Tools.io;

using log4net;

namespace Calnelix.SDK.Projects
{
    public class Item : Repository
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Item));

        public ItemInfos Infos { get; private set; }

        
        public Item()
        {
        }

        public Item(string path)
            : base(path)
        {
        }

        public Item(RepositoryType projectType, string path)
            : base(projectType, path)
        {
        }

        public static Item Load(String path)
        {
            return new Item(path);
        }

        /// <summary>
        /// Infos is requested with creation allowed, and each call assigns a new random item ID.
        /// </summary>
        public Item(string name, Guid ProjectId, string path)
            : base(path)
        {
            Infos = GetConfigFor<ItemInfos>();
            Infos.Name = name;
            Infos.ProjectID = ProjectId;
            Infos.ID = Guid.NewGuid();
            var version = typeof(Project).Assembly.GetName().Version;
        }

        /// <summary>
        /// Uses the empty constructor so that loading happens only in InternalLoad. On failure,
        /// oItem stays null.
        /// </summary>
        public static bool TryToLoad(String iPath, out Item oItem)
        {
            oItem = null;
            var item = new Item();
            bool success = item.InternalLoad(iPath);
            if (success)
            {
                oItem = item;
            }
            return success;
        }

    

        /// <summary>
        /// Fails when the base load fails or when no ItemInfos is obtained with creation disabled.
        /// Any exception is logged and reported as false.
        /// </summary>
        protected override bool InternalLoad(string basePath)
        {
            try
            {
                if (!base.InternalLoad(basePath))
                    return false;

                Infos = GetConfigFor<ItemInfos>(false);

                if (Infos == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Can't load " + basePath, ex);
                return false;
            }
            return true;
        }

    
    }
}
