/*
 * Declares a single yes-or-no permission query, answered by implementers through HasPermission.
 */
namespace RalmeTor.Core
{
    public interface IXdePermissionFilter
    {
        bool HasPermission();
    }
}
