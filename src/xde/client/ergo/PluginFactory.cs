/*
 * Plugin entry point named ergo that adds one postureModuleFactory to the caller's list of module
 * factories.
 */
using System.Collections.Generic;

namespace xde.client.ergo {
	public class PluginFactory : IPluginFactory
	{
		public static string pluginName { get {return "ergo";} }
		public string name { get {return "ergoPlugin";} }
		
		public void loadFactories(List<IModuleFactory> factories)
		{
			factories.Add(new postureModuleFactory());
		}
	}
}
