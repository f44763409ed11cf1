/*
 * Contract for items that can erase themselves through a single Erase call.
 */
namespace Calnelix.SDK.Projects
{
    public interface IErasableItem
    {
        void Erase();
    }
}
