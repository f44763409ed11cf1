/*
 * Maps the exact type string core/SweptVolume to a new SweptVolume for the given client and id;
 * any other string yields null.
 */
using System;
using xde_types;
using xde.unity.math;
using almedor;



namespace xde.client.core {
	public class sweptVolumeModuleFactory : IModuleFactory
	{	

		static sweptVolumeModuleFactory()
		{
		}
		public IClientComponent createComponent(String type, XdeClient client, Int64 id)
		{
			if (type == "core/SweptVolume")
			{
				return new SweptVolume(client, id);
			}
			return null;
		}
	}


}
