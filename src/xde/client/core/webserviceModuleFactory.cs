/*
 * Maps a component type string to a new client component, trying the known strings one after
 * another with an exact, case-sensitive comparison and returning null when none matches.
 */
namespace xde.client.core
{
    public class webserviceModuleFactory : xde.client.IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            
            // Each string has to equal the class's static Type key, as "core/WsExtract" does for
            // WsExtract, or this factory will never build that class.
            if (type == "core/CurlSingleton")
                return new CurlSingleton(client, id);
            if (type == "core/HttpGetter")
                return new HttpGetter(client, id);
            if (type == "core/WsComponent")
                return new WsComponent(client, id);
            if (type == "core/WsToUnitJointPDCoupling")
                return new WsToUnitJointPDCoupling(client, id);
            if (type == "core/WsToRigidBodySlidingVelocity")
                return new WsToRigidBodySlidingVelocity(client, id);
            if (type == "core/WsToWeldableJoint")
                return new WsToWeldableJoint(client, id);
            if (type == "core/WsToGraspManipulator")
                return new WsToGraspManipulator(client, id);
            if (type == "core/WsToSetPosition")
                return new WsToSetPosition(client, id);
            if (type == "core/WsToBool")
                return new WsToBool(client, id);
            if (type == "core/WsToInt")
                return new WsToInt(client, id);
            if (type == "core/WsCuller")
                return new WsCuller(client, id);
            if (type == "core/WsExtract")
                return new WsExtract(client, id);

            // An unknown type gives null rather than an exception.
            return null;
        }
    }
}
