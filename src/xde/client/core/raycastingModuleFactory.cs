/*
 * Creates raycast scene and collider components from their type strings; any other type yields
 * null.
 */
using UnityEngine;
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class raycastingModuleFactory: IModuleFactory
{
	static raycastingModuleFactory()
	{
	}

	public IClientComponent createComponent(string type, XdeClient client, long id)
	{
		if (type == "core/RaycastScene") 
		{
			return new RaycastScene(client, id);
		} 
		if (type == "core/RaycastCollider") 
		{
			return new RaycastCollider(client, id);
		} 
		return null;
	}
}
}
