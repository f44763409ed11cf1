/*
 * Turns a hand component type string into a new component bound to the given client and id, and
 * returns null for any other string.
 */
namespace xde.client.hand
{
    public class skeletondevicesModuleFactory : IModuleFactory
    {
        static skeletondevicesModuleFactory()
        {
        }

        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
          // Matching is exact, case-sensitive string equality, checked in order.
          if (type == "hand/LeapSkeletonDevice")
            return new LeapSkeletonDevice(client, id);
          if (type == "hand/LeapSmartAttach")
            return new LeapSmartAttach(client, id);
          if (type == "hand/ARTHandDevice")
            return new ARTHandDevice(client, id);
          return null;
        }
    }


} /* namespace */
