/*
 * Base class for addons: the constructor reads the subclass's own AddonConfigurationAttribute to
 * set the name, mandatory flag and menu visibility, and ApplyConfiguration then lets a project
 * configuration hide the addon or, with ForceDisplay, show it in any case.
 */
using System;

using Calnelix.SDK.Projects.Tools.Extensions;

namespace Calnelix.SDK.Projects.Addons
{
    public abstract class AddonBase
    {
        public string Name { get; private set; }

        public bool HideMenu { get; set; }

        public bool IsMandatory { get; private set; }

        public  bool IsUiAvailable => !HideMenu;

        public virtual int Order { get { return 0; } }

        protected AddonBase()
        {
            InitAddonFromAttributte(this.GetCustomAttribute<AddonConfigurationAttribute>());
        }

        private void InitAddonFromAttributte(AddonConfigurationAttribute attribute)
        {
            if (attribute != null)
            {
                this.Name = attribute.Name;
                this.IsMandatory = attribute.IsMandatory;
                this.HideMenu = attribute.TechnicalAddon || attribute.HideMenu;
            }
            else
            {
                // Without the attribute the name is the class name with every "Addon" removed,
                // e.g. AddonWizard gives "Wizard".
                this.Name = this.GetType().Name.Replace("Addon", string.Empty);
            }
        }

        public void ApplyConfiguration(SDK.Projects.Configurations.Addon cfg)
        {
            this.HideMenu = cfg.HideMenu || this.HideMenu;
            if (cfg.ForceDisplay) this.HideMenu = false;
        }
    }
}
