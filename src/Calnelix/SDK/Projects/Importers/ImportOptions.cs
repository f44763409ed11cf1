/*
 * Holds settings for an import: the input paths, optional tessellation limits, a unit and a
 * tolerance, each left null until a caller sets it.
 */
using System.Collections.Generic;

namespace Calnelix.SDK.Projects.Importers
{
    public class ImportOptions
    {
        /// <summary>
        /// With this constructor, Paths stays null until it is assigned.
        /// </summary>
        public ImportOptions() { }

        public ImportOptions(string inputFile)
        {
            Paths = new List<string>() { inputFile };
        }

        public ImportOptions(IEnumerable<string> inputFiles)
        {
            // The sequence is copied into a new list, so later changes to the caller's collection
            // don't show here.
            Paths = new List<string>(inputFiles);
        }

        public double? MaxFaceSag { get; set; }
        public double? MaxFaceLeng { get; set; }
        public double? MaxFaceAngle { get; set; }

        /// <summary>
        /// Unit returned by the importer
        /// </summary>
        public double? Unit { get; set; }

        /// <summary>
        /// Tolerance used for the importer
        /// </summary>
        public double? Tolerance { get; set; }

        /// <summary>
        /// True when at least one of the three face limits is set; for example, setting only
        /// MaxFaceAngle is enough. Unit and Tolerance are not checked.
        /// </summary>
        public bool HasTesselationOptions
        {
            get { return MaxFaceSag.HasValue || MaxFaceLeng.HasValue || MaxFaceAngle.HasValue; }
        }

        public IEnumerable<string> Paths { get; set; }
    }
}
