/*
 * Holds the settings for one quadric edge-collapse decimation step as plain properties with
 * defaults set in the constructor. A new instance asks for 100000 faces, a 0.3 quality threshold
 * and a boundary weight of 1, with optimal placement and auto-clean on and every other flag off.
 * Callers change properties before handing the instance on as an IMeshLabFilter.
 */
using Calnelix.SDK.Projects.External.MeshLab.Core;

namespace Calnelix.SDK.Projects.External.MeshLab.Filters
{
    [FilterName("Quadric Edge Collapse Decimation")]
    public class QuadricEdgeCollapseDecimationFilter : IMeshLabFilter
    {
        public QuadricEdgeCollapseDecimationFilter()
        {
            FacesCount = 100000;
            TargetPerc = 0f;
            QualityThr = 0.3f;
            PreserveBoundary = false;
            BoundaryWeight = 1f;
            PreserveNormal = false;
            PreserveTopology = false;
            OptimalPlacement = true;
            PlanarQuadric = false;
            QualityWeight = false;
            AutoClean = true;
            Selected = false;
        }

        /// <summary>
        /// The attribute carries "TargetFaceNum" as a separate parameter name, so code that reads
        /// names through ParamName sees that string rather than FacesCount.
        /// </summary>
        [ParamName("TargetFaceNum")]
        public int FacesCount { get; set; }

        public float TargetPerc { get; set; }
        public float QualityThr { get; set; }
        public float BoundaryWeight { get; set; }
        public bool PreserveBoundary { get; set; }
        public bool PreserveNormal { get; set; }
        public bool PreserveTopology { get; set; }

        public bool OptimalPlacement { get; set; }
        public bool PlanarQuadric { get; set; }
        public bool QualityWeight { get; set; }
        public bool AutoClean { get; set; }
        public bool Selected { get; set; }
    }
}
