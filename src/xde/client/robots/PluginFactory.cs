/*
 * Registers the robots plugin: loadFactories appends its four module factories to the
 * caller-supplied list and leaves any entries already in that list in place.
 */
using System.Collections.Generic;

using xde.client;
using xde_types;

namespace xde.client.robots
{
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "robots"; } }
        public string name  {
            get { return "robotsPlugin"; }
        }
        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new trajectoryModuleFactory());
            factories.Add(new robotsModuleFactory());
            factories.Add(new cortexModuleFactory());
            factories.Add(new robot_moveModuleFactory());
        }
    }
}
