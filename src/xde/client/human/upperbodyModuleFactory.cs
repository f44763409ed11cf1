/*
 * Builds an UpperBody bound to the given client and id only when the type string is exactly
 * "human/UpperBody". Any other string yields null.
 */
namespace xde.client.human
{
    public class upperbodyModuleFactory : IModuleFactory
    {

        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "human/UpperBody")
            {
                return new UpperBody(client, id);
            }
            else return null;
        }
    }
}
