/*
 * Reports whether a model is purely polygonal. Every part is visited with one shared
 * RepresentationValidator whose flags only ever turn on.
 */
using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	public class PolyValidator : ModelData_Model.VoidElementVisitor
	{
		private class RepresentationValidator : ModelData_Part.VoidRepresentationVisitor
		{
			internal bool HasShape { get; private set; }
			internal bool HasTriangle { get; private set; }

			public RepresentationValidator()
			{
				HasShape = false;
				HasTriangle = false;
			}

			public override void Apply(ModelData_BRepRepresentation p_brep)
			{
				HasShape = true;
			}

			public override void Apply(ModelData_PolyRepresentation p_poly)
			{
				HasTriangle = true;
			}
		}

		private readonly RepresentationValidator m_validator;

		public PolyValidator()
		{
			m_validator = new RepresentationValidator();
		}

		public override void Apply(ModelData_Part p_part)
		{
			p_part.Accept(m_validator);
		}

		/// <summary>
		/// False if any part had a B-Rep or none had a polygonal representation, including when no
		/// part was visited.
		/// </summary>
		public bool Result()
		{
			// Check if model has shapes or does not have triangles
			if (m_validator.HasShape || !m_validator.HasTriangle)
			{
				return false;
			}

			return true;
		}
	}
}
