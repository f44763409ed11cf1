/*
 * Builds devices-module client components from their type strings and registers msgpack
 * serializers for three core value types. The registrations happen once, the first time the class
 * is used.
 */
namespace xde.client.core
{
    public class devicesModuleFactory : IModuleFactory
    {
        /// <summary>
        /// The runtime runs a static constructor once, before the first instance is made or any
        /// static member is used, so these registrations are in place before createComponent can be
        /// called.
        /// </summary>
        static devicesModuleFactory()
        {
            almedor.serialization.msgpack.Registry.Register<xde_types.core.grasp_offset_mode>(new xde_types.core.xde_grasp_offset_mode());
            almedor.serialization.msgpack.Registry.Register<xde_types.core.pbm_state>(new xde_types.core.xde_pbm_state());
            almedor.serialization.msgpack.Registry.Register<xde_types.core.spacemouse_state>(new xde_types.core.xde_spacemouse_state());
        }

        /// <summary>
        /// Compares type with each known string in turn using ordinal, case-sensitive equality, and
        /// builds the first match with the given client and id; for example,
        /// "core/GraspManipulatorMonitor" yields a GraspManipulatorMonitor.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "core/PositionProvider")
                return new PositionProvider(client, id);

            if (type == "core/VelocityProvider")
                return new VelocityProvider(client, id);

            if (type == "core/StateProvider")
                return new StateProvider(client, id);

            if (type == "core/SpaceMouse")
                return new SpaceMouse(client, id);

            if (type == "core/ClientVelocityProvider")
                return new ClientVelocityProvider(client, id);

            if (type == "core/TransformDevice")
                return new TransformDevice(client, id);

            if (type == "core/ARTDevice")
                return new ARTDevice(client, id);

            if (type == "core/OptitrackDevice")
                return new OptitrackDevice(client, id);

            if (type == "core/OpenVRDevice")
                return new OpenVRDevice(client, id);

            if (type == "core/VelocityBasedManipulator")
                return new VelocityBasedManipulator(client, id);

            if (type == "core/PositionBasedManipulator")
                return new PositionBasedManipulator(client, id);

            if (type == "core/PositionBasedManipulatorMonitor")
                return new PositionBasedManipulatorMonitor(client, id);

            if (type == "core/GraspManipulator")
                return new GraspManipulator(client, id);

            if (type == "core/GraspManipulatorMonitor")
                return new GraspManipulatorMonitor(client, id);

            // An unknown type, or a null one since no comparison then matches, returns null, so
            // callers must handle a null result.
            return null;
        }
    }
} // end of namespace xde
