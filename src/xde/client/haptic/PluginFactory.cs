/*
 * Adds the haptic plugin's single module factory, which maps component type strings to the client
 * component classes that should be built.
 */
using System.Collections.Generic;
using almedor.serialization.msgpack;

namespace xde.client.haptic
{
	public class virtuoseModuleFactory : IModuleFactory
	{
        /// <summary>
        /// Runs once before the factory class is first used, registering serializers for the
        /// trigger_input and button_mode enums.
        /// </summary>
        static virtuoseModuleFactory()
        {
            Registry.Register<xde_types.haptic.trigger_input>(new xde_types.haptic.xde_trigger_input());
            Registry.Register<xde_types.haptic.button_mode>(new xde_types.haptic.xde_button_mode());
        }
        /// <summary>
        /// Compares type against four names, the first as a literal and the rest via each class's
        /// Type; any other string returns null, which callers must handle.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
		{
            if(type == "haptic/VirtuoseCartesian")
				return new VirtuoseCartesian(client, id);	
            if(type == VirtuoseGripperController.Type)
				return new VirtuoseGripperController(client, id);	
            if(type == VirtuoseUnitJointController.Type)
				return new VirtuoseUnitJointController(client, id);	
            if(type == HapticManipulator.Type)
				return new HapticManipulator(client, id);
			return null;
		}
	}

    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "haptic"; } }
        public string name { get { return "hapticPlugin"; } }

        /// <summary> load YYYFactories to the list ModuleFactories </summary>
        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new virtuoseModuleFactory());
        }
    }
}
