/*
 * Declares a permission contract: CheckPermission returns a boolean and UpdatePermission returns
 * nothing.
 */
namespace RalmeTor.Core
{
    public interface IXdePermissionUser
    {
        bool CheckPermission();
        void UpdatePermission();
    }
}
