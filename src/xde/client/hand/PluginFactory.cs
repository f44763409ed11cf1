/*
 * Identifies the hand plugin, named "handPlugin". loadFactories appends three module factories, in
 * a fixed order, to the list the caller passes in.
 */
using System.Collections.Generic;
namespace xde.client.hand
{
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "hand"; } }

        public string name { get { return pluginName + "Plugin"; } }

        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new mitten_handModuleFactory());
            factories.Add(new handModuleFactory());
            factories.Add(new skeletondevicesModuleFactory());
        }
    }
}
