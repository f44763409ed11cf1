/*
 * Joins every solid of an ASCII STL file into one solid. Lines are copied from the source except
 * those naming a solid, and the result is wrapped in a single header and footer. The one-argument
 * form writes to a temporary file and then swaps it in place of the input.
 */
using System.IO;
namespace Calnelix.SDK.Projects.Importers
{
    public static class StlTools
    {
        /// <summary>
        /// Returns false, writing nothing, when the file is empty or its first line lacks the
        /// "solid " prefix, as with binary STL.
        /// </summary>
        public static bool mergeAllSolids(string iInputFilePath, string oOutputFilePath)
        {
            using (StreamReader sr = new StreamReader(iInputFilePath))
            {
                string lSolidLine = sr.ReadLine();
                if (lSolidLine == null || !lSolidLine.StartsWith("solid "))
                    return false;

                using (StreamWriter sw = new StreamWriter(oOutputFilePath, false))
                {
                    sw.WriteLine("solid coucou");
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // "endsolid a" matches "solid ", and a bare "endsolid" matches the second
                        // test, so both footers and headers are dropped; input "solid a / facet… /
                        // endsolid a / solid b / facet… / endsolid b" becomes one solid with both
                        // facets.
                        if (!line.Contains("solid ") && !line.Contains("endsolid"))
                            sw.WriteLine(line);
                    }
                    sw.WriteLine("endsolid");
                    sw.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// When the merge reports false the input file is not touched.
        /// </summary>
        public static void mergeAllSolids(string iInputFilePath)
        {
            using (Calnelix.SDK.Projects.Tools.io.TemporaryFilesHandler lHandler = new Calnelix.SDK.Projects.Tools.io.TemporaryFilesHandler())
            {
                var tmpPath = lHandler.GetPath("cleaned.stl");

                if (mergeAllSolids(iInputFilePath, tmpPath))
                {
                    File.Delete(iInputFilePath);
                    File.Move(tmpPath, iInputFilePath);
                }
            }
        }
    }
}
