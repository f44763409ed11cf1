/*
 * Adds four module factories to the list the caller passes in, in a fixed order; pluginName and
 * name each return a constant string.
 */
using System.Collections.Generic;

namespace xde.client.control
{
	public class PluginFactory : IPluginFactory
	{
		public static string pluginName
		{
			get { return "control"; }
		}
		public string name
		{
			get { return "controlPlugin"; }
		}
		public void loadFactories (List<IModuleFactory> factories)
		{
			factories.Add (new urdfexporterModuleFactory ());
			factories.Add (new robotmonitorModuleFactory ());
			factories.Add (new modelModuleFactory ());
			factories.Add (new torquesestimatorModuleFactory ());
		}
	}
}
