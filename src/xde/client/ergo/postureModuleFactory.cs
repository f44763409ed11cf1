/*
 * Builds the ergo client components from their type strings, and registers the posture_parameters
 * serializer once, before the class is first used.
 */
using System;
using xde.client;
using xde_types;
using xde_types.ergo;
using almedor;
using almedor.serialization.msgpack;
using xde.client.core;
using xde.client.ergo;
namespace xde.client.ergo { 
	public class postureModuleFactory : IModuleFactory
	{
		static postureModuleFactory()
		{
			Registry.Register<xde_types.ergo.posture_parameters>(new xde_types.ergo.xde_posture_parameters());
		}
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			if (type == Posture.Type)
				return new Posture(client, id);
			if (type == PostureExporter.Type)
				return new PostureExporter(client, id);
			// Any other type string yields null.
			return null;
		}
	}
}
