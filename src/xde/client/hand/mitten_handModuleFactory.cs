/*
 * Builds a MittenHand for the type string "hand/MittenHand" and returns null for every other
 * string; the static constructor does nothing.
 */
using almedor;
using xde.client.core;

namespace xde.client.hand
{
public class mitten_handModuleFactory : IModuleFactory
{
    static mitten_handModuleFactory()
    {
    }
    public IClientComponent createComponent(string type, XdeClient client, long id)
    {
        if (type == "hand/MittenHand")
            return new MittenHand(client, id);

        return null;
    }
}
} // namespace xde.client.hand
