using RalmeTor.Core.Component;
using xde.client;

namespace RalmeTor.Core{
    /// <summary>
    /// A pair of lookups used when resolving an editor behaviour.
    /// </summary>
    public interface IXdeEditorBehaviour{
        // get the reference to the Unity component that one wants to resolve.
        IUnityEditorComponent GetComponentForResolve();
        // get the client component between resolving.
        IClientComponent GetClientComponentForResolve();
    }
}
