namespace xde.client.core
{
/**
 * Module Welder
 *
 *
 * @brief Simulation of the welding operation
 *
 */



/**
 * Factory welder
 *
 *
 * @brief Simulation of the welding operation
 *
 */

public class welderModuleFactory : IModuleFactory
{
    /// <summary>
    /// Registers the weld_joint_state serializer once, before any instance of this factory is used.
    /// </summary>
    static welderModuleFactory()
    {
        almedor.serialization.msgpack.Registry.Register<xde_types.core.weld_joint_state>(
                    new xde_types.core.xde_weld_joint_state());
    }

    /// <summary>
    /// Maps a type string to a new component. It returns null for unknown types so that another
    /// factory in the list can handle them.
    /// </summary>
    public IClientComponent createComponent (string type, XdeClient client, long id)
    {
        if (type == "core/Welder")
        {
           return new Welder (client, id);
        }
        if (type == "core/WeldableJoint")
        {
           return new WeldableJoint (client, id);
        }
        if (type == "core/CutJoint")
        {
           return new CutJoint (client, id);
        }
        return null;
    }

}





}
