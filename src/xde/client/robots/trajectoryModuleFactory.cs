/*
 * Maps a component type string to a new trajectory player or recorder bound to the given client
 * and id; any other string yields null.
 */
using xde.client;

namespace xde.client.robots
{
    public class trajectoryModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            switch (type)
            {
                case "robots/TrajectoryPlayer":
                    return new TrajectoryPlayer(client, id);
                case "robots/TrajectoryRecorder":
                    return new TrajectoryRecorder(client, id);
                default:
                    return null;
            }
        }
    }
}
