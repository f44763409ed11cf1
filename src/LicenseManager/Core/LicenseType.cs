/*
 * Kinds of license mapped to integers; Undefined is -1, Machine aliases MachineOnline.
 */
namespace LicenseManager.Core
{
    internal enum LicenseType
    {
        MachineOnline = 0,
        MachineOffline = 1,
        Floating = 2,
        Undefined = -1,
        Machine = MachineOnline,
    }
}
