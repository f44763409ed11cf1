/*
 * Builds composite joint instances from type strings for eight joint kinds. Before the class is
 * first used, it registers msgpack serializers for three generic joint value types.
 */
using xde_types;

namespace xde.client.core
{
    public class composite_jointsModuleFactory : IModuleFactory {        
        /// <summary>
        /// A static constructor runs once before the class is first used, so the registrations
        /// exist before any createComponent call.
        /// </summary>
        static composite_jointsModuleFactory() {
            almedor.serialization.msgpack.Registry.Register<xde_types.core.generic_joint_position>(new xde_types.core.xde_generic_joint_position());
            almedor.serialization.msgpack.Registry.Register<xde_types.core.generic_joint_velocity>(new xde_types.core.xde_generic_joint_velocity());
            almedor.serialization.msgpack.Registry.Register<xde_types.core.generic_joint_state>(new xde_types.core.xde_generic_joint_state());
        }
        /// <summary>
        /// Uses exact, case-sensitive string equality on type; any string that does not match
        /// returns null, so callers must handle null.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
           
            if (type == "core/CylindricalJoint")
                return new CylindricalJoint(client, id);
            if (type == "core/PointOnLineJoint")
                return new PointOnLineJoint(client, id);
            if (type == "core/CardanJoint")
                return new CardanJoint(client, id);
            if (type == "core/PlanarJoint")
                return new PlanarJoint(client, id);
            if (type == "core/LineOnPlaneJoint")
                return new LineOnPlaneJoint(client, id);
            if (type == "core/PointOnPlaneJoint")
                return new PointOnPlaneJoint(client, id);
            if (type == "core/RectangularJoint")
                return new RectangularJoint(client, id);
            if (type == "core/CubicJoint")
                return new CubicJoint(client, id);
            return null;
        }
    }
}
