// Stand-in for Zenject: what a context calls once, after its installers ran and the scene was injected.
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }
}
