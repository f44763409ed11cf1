/*
 * Creates a RigidBodyAmbientDamping for the exact type string core/RigidBodyAmbientDamping and
 * returns null for any other type.
 */
using System;
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core {
	public class rigidbody_extModuleFactory: IModuleFactory {
	public IClientComponent createComponent(string type, XdeClient client, Int64 id)
	{
		if (type == "core/RigidBodyAmbientDamping")
		{
			return new RigidBodyAmbientDamping(client, id);
		}



	    return null;
	}
}
}
