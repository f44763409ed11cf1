/*
 * Registers four msgpack type handlers from the hand module in the shared Registry within a static
 * constructor, which C# runs once before first use of this class. createComponent builds
 * HandParameters or ParametricHand from their type strings.
 */
using almedor;
using xde.client.core;

namespace xde.client.hand
{
public class handModuleFactory : IModuleFactory
{
    static handModuleFactory()
    {
        almedor.serialization.msgpack.Registry.Register(new xde_types.hand.xde_hand_parameters_generator());
        almedor.serialization.msgpack.Registry.Register(new xde_types.hand.xde_finger_bone_parameters());
        almedor.serialization.msgpack.Registry.Register(new xde_types.hand.xde_finger_parameters());
        almedor.serialization.msgpack.Registry.Register(new xde_types.hand.xde_hand_parameters());
    }
    public IClientComponent createComponent(string type, XdeClient client, long id)
    {
        if (type == "hand/HandParameters")
            return new HandParameters(client, id);

        if (type == "hand/ParametricHand")
            return new ParametricHand(client, id);

        // Any type string other than the two above yields null.
        return null;
    }
}
} // namespace xde.client.hand
