/*
 * Adds, removes and tests addon entries in an AddonConfigFile, matching entries only by the simple
 * type name stored in Addon.Type. Add and remove reject any type that is not assignable to
 * AddonBase by throwing TypeLoadException, and EnableAddon just routes to one or the other. The
 * generic overloads forward to the Type-based ones.
 */
using Calnelix.SDK.Projects.Addons;
using Calnelix.SDK.Projects.Configurations;
using System;
using System.Linq;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class AddonConfigFileExtensions
    {
        public static bool HaveAddon(this AddonConfigFile config, Type type)
        {
            // SingleOrDefault throws InvalidOperationException if more than one entry has this
            // name. Matching uses Name without namespace, so two addon classes with the same name
            // in different namespaces count as the same addon.
            return config.Addons.SingleOrDefault(a => a.Type == type.Name) != null;
        }

        public static bool HaveAddon<T>(this AddonConfigFile config) where T : AddonBase
        {
            return HaveAddon(config, typeof (T));
        }

        public static void AddAddon(this AddonConfigFile config, Type type)
        {
            if (!typeof (AddonBase).IsAssignableFrom(type))
                throw new TypeLoadException("must be an AddonBase");

            // Adding is skipped when an entry with the name already exists, so calling this
            // repeatedly leaves one entry.
            if (!HaveAddon(config, type))
            {
                var addon = new Addon
                {
                    Type = type.Name
                };

                config.Addons.Add(addon);
            }
        }

        public static void AddAddon<T>(this AddonConfigFile config) where T : AddonBase
        {
            AddAddon(config, typeof (T));
        }

        public static void RemoveAddon(this AddonConfigFile config, Type type)
        {
            if (!typeof (AddonBase).IsAssignableFrom(type))
                throw new TypeLoadException("must be an AddonBase");

            // ToList takes a snapshot first, because removing from the collection while
            // enumerating the live Where query would throw; every entry with the name is removed.
            foreach (var addon in config.Addons.Where(a => a.Type == type.Name).ToList())
            {
                config.Addons.Remove(addon);
            }
        }

        /// <summary>
        /// Unlike AddAddon&lt;T&gt;, T has no AddonBase constraint here, so a wrong type is only
        /// caught at run time by the TypeLoadException check.
        /// </summary>
        public static void RemoveAddon<T>(this AddonConfigFile config)
        {
            RemoveAddon(config, typeof (T));
        }

        public static void EnableAddon<T>(this AddonConfigFile config, bool enable)
        {
            EnableAddon(config, typeof (T), enable);
        }

        public static void EnableAddon(this AddonConfigFile config, Type type, bool enable)
        {
            if (enable)
            {
                AddAddon(config, type);
            }
            else
            {
                RemoveAddon(config, type);
            }
        }
    }
}
