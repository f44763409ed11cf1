/*
 * Creates a client component for a type string: RobotMonitor or RobotMonitorExporter with the
 * given client and id, and null for any other type.
 */
using xde.client;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.control
{
	public class robotmonitorModuleFactory : IModuleFactory
	{
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			if (type == "control/RobotMonitor")
				return new RobotMonitor(client, id);
			if (type == "control/RobotMonitorExporter")
				return new RobotMonitorExporter(client, id);

			return null;
		}
	}




}
