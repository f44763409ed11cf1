/*
 * Turns each part into a copy that keeps only polygonal geometry. It first meshes the part's B-Rep
 * when the part has no polygonal representation or when forcing is on. Parts without B-Rep bodies
 * just get their existing polygons copied.
 */
using UnityEngine;
using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	public class BRepFilter : ModelFilter
	{
		private ModelAlgo_BRepMesherParameters m_parameters;
		private bool m_force;

		public BRepFilter(ModelAlgo_BRepMesherParameters p_parameters, bool p_force = false) : base()
		{
			m_parameters = p_parameters;
			m_force = p_force;
		}

		protected override ModelData_Part Filter(ModelData_Part p_part)
		{
			// No B-Rep, or an empty body list, leaves nothing to mesh, so only the existing
			// polygons are carried over.
			if (p_part.BRepRepresentation() == null || p_part.BRepRepresentation().Get() == null)
			{
				// Empty part
				var copy = p_part.CopyPart();
				if (!p_part.CopyPolyRepresentation(copy) && IsVerbose)
					UnityEngine.Debug.LogWarning(
						$"[CADEX] Part {p_part.Name()} has empty representation, generating only node in hierarchy");
				return copy;
			}

			ModelData_Part part;
			if (m_force || p_part.PolyRepresentation(ModelData_RepresentationMask.ModelData_RM_Any) == null)
			{
				part = p_part.CopyPart();
				// Only the B-Rep is put on the fresh copy, so the mesher computes its triangles on
				// that copy.
				part.AddFilteredRepresentation(p_part, RepresentationFilter.BREP_ONLY);

				var mesher = new ModelAlgo_BRepMesher(m_parameters);
				mesher.Compute(part);
			}
			else
			{
				part = p_part;
			}

			// The result gets only the polygons. When CopyPolyRepresentation reports nothing
			// copied, the part is still returned as a bare hierarchy node, with a warning if
			// verbose.
			var copied = p_part.CopyPart();
			if (!part.CopyPolyRepresentation(copied) && IsVerbose)
				UnityEngine.Debug.LogWarning(
					$"[CADEX] Part {p_part.Name()} has empty representation, generating only node in hierarchy");
			return copied;
		}
	}
}
