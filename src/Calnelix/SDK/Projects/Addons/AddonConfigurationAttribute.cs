/*
 * Declares the settings that AddonBase's constructor reads for each addon. Inherited = false means
 * a subclass gets none of its base's settings and falls back to the class-name default. Omitted
 * arguments give an optional, hidden addon with no name or icon.
 */
using System;

namespace Calnelix.SDK.Projects.Addons
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class AddonConfigurationAttribute : Attribute
    {
        public AddonConfigurationAttribute(bool isMandatory = false, string name = null, string iconName = null, bool hideMenu = true, bool technicalAddon = false, bool forceDisplay = false)
        {
            Name = name;
            HideMenu = hideMenu;
            IconName = iconName;
            IsMandatory = isMandatory;
            TechnicalAddon = technicalAddon;
            ForceDisplay = forceDisplay;
        }

        public string Name { get; private set; }

        public bool HideMenu { get; set; }

        public string IconName { get; private set; }

        public bool IsMandatory { get; private set; }

        public bool TechnicalAddon { get; private set; }

        public bool ForceDisplay { get; set; }
    }
}
