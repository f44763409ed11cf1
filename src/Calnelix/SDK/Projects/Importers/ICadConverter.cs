/*
 * Contract for writing an STL file to a given output path using import options.
 */
namespace Calnelix.SDK.Projects.Importers
{
    public interface ICadConverter
    {
        void ConvertSurfacicToStl(string iOutputFilePath, ImportOptions iOptions);
    }
}
