/*
 * Maps wire component type strings to FEWire and FEWireVelocityMonitor proxies, after registering
 * the wire data types once in its static constructor.
 */
using xde.client;
using almedor;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.core {
	public class fewireModuleFactory : IModuleFactory {
		/// <summary>
		/// Runs once, before the first instance is created or a static member is used.
		/// </summary>
		static fewireModuleFactory() {
			Registry.Register(new xde_types.core.xde_wire_configuration());
			Registry.Register(new xde_types.core.xde_wire_stiffness_computation_mode());
			Registry.Register(new xde_types.core.xde_wire_state());
			Registry.Register(new xde_types.core.xde_wire_state_complete());
			Registry.Register(new xde_types.core.xde_wire_compression());
			Registry.Register(new xde_types.core.xde_wire_positions());
			Registry.Register(new xde_types.core.xde_wire_velocities());
		}

		/// <summary>
		/// Comparison is exact and case-sensitive; any other type string, including null, returns
		/// null.
		/// </summary>
		public IClientComponent createComponent(string type, XdeClient client, long id) {
			if (type == "core/FEWire") {
				return new FEWire(client, id);
			} else if (type == "core/FEWireVelocityMonitor") {
				return new FEWireVelocityMonitor(client, id);
			} 
			return null;
		}
	}
}
