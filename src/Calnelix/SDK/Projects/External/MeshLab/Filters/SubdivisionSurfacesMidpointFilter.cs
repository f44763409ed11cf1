using Calnelix.SDK.Projects.External.MeshLab.Core;

namespace Calnelix.SDK.Projects.External.MeshLab.Filters
{
    /// <summary>
    /// Splits every edge at its midpoint, so each triangle becomes four, Iterations times. Only
    /// edges longer than Threshold (in model units) are split.
    /// </summary>
    [FilterName("Subdivision Surfaces: Midpoint")]
    public class SubdivisionSurfacesMidpointFilter : IMeshLabFilter
    {
        public SubdivisionSurfacesMidpointFilter()
        {
            Iterations = 1;
            Threshold = new BoundedFloat(0f, 0f, float.MaxValue);
            Selected = false;
        }

        public int Iterations { get; set; }
        public BoundedFloat Threshold { get; set; }
        public bool Selected { get; set; }
    }
}
