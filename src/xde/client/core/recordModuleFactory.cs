/*
 * Builds the recorder component whose type string matches exactly, case-sensitively:
 * core/InputRecorder, core/LocalInputRecorder or core/RemoteInputRecorder. It returns null for any
 * other type.
 */
using System;
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core {
	public class recordModuleFactory: IModuleFactory {
	public IClientComponent createComponent(string type, XdeClient client, Int64 id)
	{
		if (type == "core/InputRecorder")
		{
			return new InputRecorder(client, id);
		}

		if (type == "core/LocalInputRecorder")
		{
			return new LocalInputRecorder(client, id);
		}

		if (type == "core/RemoteInputRecorder")
		{
			return new RemoteInputRecorder(client, id);
		}



	    return null;
	}
}
}
