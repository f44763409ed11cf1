/*
 * Builds client components from type names. It also registers msgpack codecs for the beam and leak
 * data types with Registry, once, before the class is first used.
 */
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class beamModuleFactory : IModuleFactory
{
	static beamModuleFactory()
	{
		// These registrations sit in a static constructor, so they run once, before the first
		// instance is created or any static member is used.
		Registry.Register<xde_types.core.beam_configuration>(new xde_types.core.xde_beam_configuration());
		Registry.Register<xde_types.core.beam_stiffness_computation_mode>(new xde_types.core.xde_beam_stiffness_computation_mode());
		Registry.Register<xde_types.core.beam_attach_mode>(new xde_types.core.xde_beam_attach_mode());
		Registry.Register<xde_types.core.beam_material>(new xde_types.core.xde_beam_material());
		Registry.Register<xde_types.core.beam_state>(new xde_types.core.xde_beam_state());
		Registry.Register<xde_types.core.beam_state_complete>(new xde_types.core.xde_beam_state_complete());
		Registry.Register<xde_types.core.beam_composition>(new xde_types.core.xde_beam_composition());
		Registry.Register<xde_types.core.beam_compression>(new xde_types.core.xde_beam_compression());
		Registry.Register<xde_types.core.beam_positions>(new xde_types.core.xde_beam_positions());
		Registry.Register<xde_types.core.beam_velocities>(new xde_types.core.xde_beam_velocities());
		Registry.Register<xde_types.core.leak_A>(new xde_types.core.xde_leak_A());
		Registry.Register<xde_types.core.leak_B>(new xde_types.core.xde_leak_B());
		Registry.Register<xde_types.core.leak_C>(new xde_types.core.xde_leak_C());
	}
	/// <summary>
	/// Compares type exactly against each class's Type string. An unrecognised name returns null,
	/// so no component is built for it.
	/// </summary>
	public IClientComponent createComponent(string type, XdeClient client, long id)
	{
		if("core/BeamAttach" == type){ return new BeamAttach(client, id); }
		if("core/Beam" == type){ return new Beam(client, id); }
		if("core/BeamVelocityMonitor" == type){ return new BeamVelocityMonitor(client, id); }
		if("core/BeamCurvatureMonitor" == type){ return new BeamCurvatureMonitor(client, id); }
		if("core/BeamStretcher" == type){ return new BeamStretcher(client, id); }
		if("core/Leaker" == type){ return new Leaker(client, id); }
		return null;
	}
}}
