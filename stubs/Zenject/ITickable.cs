// Stand-in for Zenject: what a context calls on every frame (from its Update).
namespace Zenject
{
    public interface ITickable
    {
        void Tick();
    }
}
