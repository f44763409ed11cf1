/*
 * Names an addon type that this addon depends on, with a flag to force its display; AllowMultiple
 * lets one class declare several dependencies.
 */
using System;

namespace Calnelix.SDK.Projects.Addons
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AddonDependencyAttribute : Attribute
    {
        public AddonDependencyAttribute(Type type, bool foraceDisplay = false)
        {
            Type = type;
            ForceDisplay = foraceDisplay;
        }

        public Type Type { get; private set; }

        public bool ForceDisplay { get; private set; }
    }
}
