/*
 * MeshLab parameter kinds RichInt, RichFloat, RichBool and RichAbsPerc, valued 0 to 3.
 */
namespace Calnelix.SDK.Projects.External.MeshLab.Core
{
    public enum TypeParam
    {
        RichInt,
        RichFloat,
        RichBool,
        RichAbsPerc
    };
}
