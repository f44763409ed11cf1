/*
 * Maps a component type string to a new skeleton object built with the client and id: the two
 * ARTHuman skeleton type strings get their classes, and any other string returns null.
 */
using xde_types;
using xde.unity.math;


namespace xde.client.human
{
public class arthumanModuleFactory : IModuleFactory
{
    public IClientComponent createComponent(string type, XdeClient client, long id)
    {
        if (type == "human/ARTHumanSkeleton")
            return new ARTHumanSkeleton( client, id );
        else if (type == "human/ARTHumanUpperSkeleton")
            return new ARTHumanUpperSkeleton( client, id );
        return null;
    }

}//arthumanModuleFactory
}
