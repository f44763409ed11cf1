/*
 * Builds a SkeletonController for the type string "human/SkeletonController" and returns null
 * otherwise; the static constructor first registers serializers for the controller mode and bone
 * types.
 */
using xde_types;
using xde.unity.math;


namespace xde.client.human
{
public class controllerModuleFactory : IModuleFactory
{
    /// <summary>
    /// Runs once before the class is first used, so both registrations exist before createComponent
    /// builds any controller.
    /// </summary>
    static controllerModuleFactory()
    {
        almedor.serialization.msgpack.Registry.Register<xde_types.human.controller_mode>(new xde_types.human.xde_controller_mode());
        almedor.serialization.msgpack.Registry.Register<xde_types.human.controller_bone>(new xde_types.human.xde_controller_bone());
    }
    
    public IClientComponent createComponent(string type, XdeClient client, long id)
    {
        if (type == "human/SkeletonController")
            return new SkeletonController( client, id );
        return null;
    }

}//controllerModuleFactory
}
