/*
 * Enumerates the Calnelix file kinds, valued 0 to 4 in declaration order.
 */
namespace Calnelix.SDK.Projects
{
    public enum CalnelixFile
    {
        MeshLab,
        PlayerSetting,
        EdgeletCreator,
        ConfigurationDatabase,
        CalnelixPlayerLocalConfiguration
    }
}
