/*
 * Replaces each part with a copy that carries only its polygonal representations.
 */
using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	public class PolyFilter : ModelFilter
	{
		protected override ModelData_Part Filter(ModelData_Part p_part)
		{
			var part = p_part.CopyPart();
			part.AddFilteredRepresentation(p_part, RepresentationFilter.POLY_ONLY);
			return part;
		}
	}
}
