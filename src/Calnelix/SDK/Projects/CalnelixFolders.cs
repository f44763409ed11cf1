/*
 * Enumerates the Calnelix folder kinds. With no explicit values they take 0 to 16 in order, so
 * reordering or inserting a member changes the value of each member after it.
 */
namespace Calnelix.SDK.Projects
{
    public enum CalnelixFolders
    {
        Projects,
        Tools,
        Common,
        LocalUser,
        ProjectTemplate,
        Markers,
        CamerasCalibrations,
        CamerasConfigurations,
        IMUsCalibrations,
        ProjectorsCalibrations,
        LocalUserSettings,
        CommonRoot,
        Automation,
        Models,
        Items,
        TrackingLogs,
        CommonLogs
    }
}
