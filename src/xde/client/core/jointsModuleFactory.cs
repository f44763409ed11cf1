/*
 * Creates joint-related client components from a type string. The static constructor first
 * registers a handler object with Registry for each joint data type. C# runs it once, before the
 * first instance is created. createComponent then matches the type string and builds the component
 * with the given client and id.
 */
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class jointsModuleFactory: IModuleFactory
{
	/// <summary>
	/// Each Register call pairs a data type with its xde_ handler. This happens before any
	/// component can be created through this factory.
	/// </summary>
	static jointsModuleFactory()
	{
		Registry.Register<coupling_mode>(new xde_coupling_mode());
		Registry.Register<mapped_joint_type>(new xde_mapped_joint_type());
		Registry.Register<limit_data>(new xde_limit_data());
		Registry.Register<joint_state>(new xde_joint_state());
		Registry.Register<unit_joint_state>(new xde_unit_joint_state());
		Registry.Register<ball_joint_state>(new xde_ball_joint_state());
		Registry.Register<dry_friction_state>(new xde_dry_friction_state());
		Registry.Register<unit_joint_PD_state>(new xde_unit_joint_PD_state());
		Registry.Register<unit_joint_PID_state>(new xde_unit_joint_PID_state());
	}

	/// <summary>
	/// Compares type against each string in turn with ordinal equality; the first match builds the
	/// component. The strings must equal the Type values the component classes report, for example
	/// "core/GripperController".
	/// </summary>
	public IClientComponent createComponent(string type, XdeClient client, long id)
	{
		if (type == "core/Joint") 
		{
			return new Joint(client, id);
		} 
		if (type == "core/FreeJoint") 
		{
			return new FreeJoint(client, id);
		} 
		if (type == "core/AutoParamMode") 
		{
			return new AutoParamMode(client, id);
		} 
		if (type == "core/FixedJoint") 
		{
			return new FixedJoint(client, id);
		} 
		if (type == "core/SerialHinge") 
		{
			return new SerialHinge(client, id);
		} 
		if (type == "core/SerialHinge2") 
		{
			return new SerialHinge2(client, id);
		} 
		if (type == "core/SerialHinge3") 
		{
			return new SerialHinge3(client, id);
		} 
		if (type == "core/UnitJoint") 
		{
			return new UnitJoint(client, id);
		} 
		if (type == "core/HingeJoint") 
		{
			return new HingeJoint(client, id);
		} 
		if (type == "core/PrismaticJoint") 
		{
			return new PrismaticJoint(client, id);
		} 
		if (type == "core/HelicalJoint") 
		{
			return new HelicalJoint(client, id);
		} 
		if (type == "core/BallJoint") 
		{
			return new BallJoint(client, id);
		} 
		if (type == "core/MappedJoint") 
		{
			return new MappedJoint(client, id);
		} 
		if (type == "core/UnitJointMonitor") 
		{
			return new UnitJointMonitor(client, id);
		} 
		if (type == "core/UnitJointPositionMonitor") 
		{
			return new UnitJointPositionMonitor(client, id);
		} 
		if (type == "core/MappedJointMonitor") 
		{
			return new MappedJointMonitor(client, id);
		} 
		if (type == "core/UnitJointController") 
		{
			return new UnitJointController(client, id);
		} 
		if (type == "core/UnitJointPIDController") 
		{
			return new UnitJointPIDController(client, id);
		} 
		if (type == "core/UnitJointEffort") 
		{
			return new UnitJointEffort(client, id);
		} 
		if (type == "core/DryFrictionController") 
		{
			return new DryFrictionController(client, id);
		} 
		if (type == "core/DryFrictionMonitor") 
		{
			return new DryFrictionMonitor(client, id);
		} 
		if (type == "core/SerialHingeMonitor") 
		{
			return new SerialHingeMonitor(client, id);
		} 
		if (type == "core/SerialHingeController") 
		{
			return new SerialHingeController(client, id);
		} 
		if (type == "core/GripperController") 
		{
			return new GripperController(client, id);
		} 
		// Any unmatched type, including null, yields null rather than an exception.
		return null;
	}
}
}
