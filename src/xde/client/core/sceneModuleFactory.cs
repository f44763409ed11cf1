/*
 * Turns the type strings the server reports into client component objects, all built with the same
 * client and id. A static constructor first registers msgpack serializers for the core value types
 * in the library's Registry, before any member of the class is used.
 */
using almedor.serialization.msgpack;

namespace xde.client.core
{
	/// <summary>
	/// Maps the "core/..." type names sent by the server to client component classes.
	/// </summary>
	public class sceneModuleFactory : IModuleFactory
	{
		/// <summary>
		/// The static constructor registers the serializers for the core value types once, before
		/// any factory instance is used.
		/// </summary>
		static sceneModuleFactory()
		{
			// A static constructor runs at most once per type in an application domain, so each of
			// these ten registrations happens once, however many factories are created.
			almedor.serialization.msgpack.Registry.Register<xde_types.core.persistence_mode>(new xde_types.core.xde_persistence_mode());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.collision_solver>(new xde_types.core.xde_collision_solver());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.gvm_evolution>(new xde_types.core.xde_gvm_evolution());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.contact_type>(new xde_types.core.xde_contact_type());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.performance_timer_data>(new xde_types.core.xde_performance_timer_data());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.limiter_mode>(new xde_types.core.xde_limiter_mode());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.gvm_direct_solver>(new xde_types.core.xde_gvm_direct_solver());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.contact_restitution_mode>(new xde_types.core.xde_contact_restitution_mode());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.contact_law>(new xde_types.core.xde_contact_law());
			almedor.serialization.msgpack.Registry.Register<xde_types.core.rigidbody_state>(new xde_types.core.xde_rigidbody_state());
		}

		/// <summary>
		/// Names must match exactly, case included; an unknown type returns null, so callers have
		/// to handle a missing component.
		/// </summary>
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			// The checks run top to bottom and the first exact, case-sensitive match returns a new
			// instance, which receives the caller's client and id unchanged.
			if (type == "core/Body")
			{
				return new Body(client, id);
			}
			if (type == "core/RigidBody")
			{
				return new RigidBody(client, id);
			}
			if (type == "core/RigidBodyVelocityMonitor")
			{
				return new RigidBodyVelocityMonitor(client, id);
			}
			if (type == "core/RigidBodySleepMonitor")
			{
				return new RigidBodySleepMonitor(client, id);
			}
			if (type == "core/RigidBodySlidingVelocity")
			{
				return new RigidBodySlidingVelocity(client, id);
			}
			if (type == "core/Scene")
			{
				return new Scene(client, id);
			}
			if (type == "core/StateSaver")
			{
				return new StateSaver(client, id);
			}
			if (type == "core/PerformancesTimerMonitor")
			{
				return new PerformancesTimerMonitor(client, id);
			}
			if (type == "core/DetailedPerformancesMonitor")
			{
				return new DetailedPerformancesMonitor(client, id);
			}
			if (type == "core/PhysicalTimeMonitor")
			{
				return new PhysicalTimeMonitor(client, id);
			}
			if (type == "core/PhysicsLogManager")
			{
				return new PhysicsLogManager(client, id);
			}
			// Only the thirteen names tested in this method produce a component. Any other string,
			// including a differently cased one, falls through to null.
			if (type == "core/PerformanceStress")
			{
				return new PerformanceStress(client, id);
			}
			if (type == "core/ServerSideConnect")
			{
				return new ServerSideConnect(client, id);
			}

			// Reached only when no name matched, so the caller must check for null before using
			// the result.
			return null;
		}
	}
}
