/*
 * Registers the module factories of the "human" plugin. loadFactories appends six factory
 * instances to a list supplied by the caller. Each of those factories later maps a component type
 * string to a client component.
 */
using System.Collections.Generic;

namespace xde.client.human
{
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName
        {
            get { return "human"; }
        }

        public string name
        {
            get { return "humanPlugin"; }
        }

        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new upperbodyModuleFactory());
            factories.Add(new controllerModuleFactory());
            factories.Add(new lowerbodyModuleFactory());
            factories.Add(new fullbodyModuleFactory());
            factories.Add(new skeletondevicesModuleFactory());
            factories.Add(new arthumanModuleFactory());
        }
    }
}
